using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace MiriRex.StdLib.UI
{
    /// <summary>
    /// Window showing an HTML document (std.show_html_viewer).
    /// </summary>
    public class MvHtmlViewer : MvWindow
    {
        private WebBrowser browser = new WebBrowser();
        private string htmlDocument;

        public MvHtmlViewer()
        {
            browser.Dock = DockStyle.Fill;
            Controls.Add(browser);
        }

        public string HtmlDocument
        {
            get { return htmlDocument; }
            set
            {
                htmlDocument = value;
                browser.DocumentText = value;
            }
        }

        public override bool IsAllowRunFunction(Function functionName)
        {
            return true;
        }
    }
}
