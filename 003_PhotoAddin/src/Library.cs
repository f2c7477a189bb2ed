/*
 * Holds one process-wide flag, initPhoto, which starts as false.
 */
using LorleRen.MiriRex.MvInterface;


namespace LorleRen.MiriRex.Addins
{
    static class Library
    {

        public static bool initPhoto = false;
    }
}
