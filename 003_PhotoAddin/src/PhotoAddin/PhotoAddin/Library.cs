using LorleRen.MiriRex.MvInterface;

using LorleRen.MiriRex.DSI.Utils;

namespace LorleRen.MiriRex.Addins
{
    static class Library
    {

        public static bool initPhoto = false;
    }
}
