/*
 * Contract for showing and closing MvWindow instances, exposing the current window and setting a
 * status text.
 */
using System.Windows.Forms;

namespace LorleRen.MiriRex.MvInterface
{
    public interface IWindowManager
    {
        MvWindow ActualWindow
        {
            get;
        }

        void ShowWindow(MvWindow window);

        void CloseWindow();

        void SetStatusText(string text);
    }
}
