/*
 * Defines a plain Button subclass, used for the photo editor's buttons.
 */
using System.Windows.Forms;

namespace LorleRen.MiriRex.Addins
{
    public class MvButton : Button
    {
        public MvButton()
        {
        }
    }
}
