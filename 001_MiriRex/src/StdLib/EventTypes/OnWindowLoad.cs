/*
 * Declares an empty internal class with no members.
 */
using System.Windows.Forms;

using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.EventTypes
{
    internal class OnWindowLoad
    {
    }
}
