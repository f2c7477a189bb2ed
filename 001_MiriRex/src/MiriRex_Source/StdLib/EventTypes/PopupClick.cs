using System.Windows.Forms;

using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.Core.Program;

namespace LorleRen.MiriRex.StdLib.EventTypes
{
    internal class OnWindowLoad
    {
    }
}
