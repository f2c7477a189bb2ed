// Stand-in for Microsoft.WindowsCE.Forms.InputPanel of the .NET Compact Framework:
// the soft input panel (on-screen keyboard) of a Windows Mobile device. A desktop has
// a real keyboard, so the panel only keeps its Enabled state.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        private bool enabled;

        public InputPanel()
        {
        }

        public bool Enabled
        {
            get { return enabled; }
            // Only stores the flag; the real InputPanel shows or hides the soft input panel.
            set { enabled = value; }
        }
    }
}
