using System.Windows.Forms;

namespace LorleRen.MiriRex.Core
{
    /// <summary>
    /// Screen figures the controls size themselves by.
    /// </summary>
    public static class Constants
    {
        // Height of the screen's working area (without the task bar)
        public static readonly int WORKING_HEIGHT = Screen.PrimaryScreen.WorkingArea.Height;
    }
}
