/*
 * Builds a fixed-size modal dialog in code, with a translated title, question and two buttons.
 * Activate closes it with DialogResult.OK and Later with Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorleRen.MiriRex.Core.License.UI
{
    /// <summary>
    /// Asks whether the licence is to be activated online now; OK means yes.
    /// </summary>
    class ConfirmForm : Form
    {
        public ConfirmForm()
        {
            Text = MvInterface.GS.Translator.Translate("Core.License.Confirm.Title", "License activation", null);
            // In the 300 by 110 client area the label spans y 10 to 60, and both buttons share a
            // row from y 70 to 98.
            ClientSize = new Size(300, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Label label = new Label();
            label.Text = MvInterface.GS.Translator.Translate("Core.License.Confirm.Text", "The license has to be activated on the license server. Activate it now?", null);
            label.SetBounds(10, 10, 280, 50);
            Button ok = new Button();
            ok.Text = MvInterface.GS.Translator.Translate("Core.License.Confirm.Ok", "Activate", null);
            // A button's DialogResult closes the modal dialog with that result, so no click
            // handler is needed.
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(110, 70, 85, 28);
            Button cancel = new Button();
            cancel.Text = MvInterface.GS.Translator.Translate("Core.License.Confirm.Cancel", "Later", null);
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(205, 70, 85, 28);
            Controls.AddRange(new Control[] { label, ok, cancel });
            // Enter acts as Activate and Escape as Later, so the keyboard gives the same results
            // as the buttons.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
