using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace MiriRex.StdLib.UI
{
    /// <summary>
    /// Window showing an HTML document (std.show_html_viewer) in a WebBrowser. Mono has no browser engine
    /// here (its WebBrowser needs Gecko through libgluezilla), so under Mono the document's text is shown
    /// instead, in a read-only text box: paragraphs, headings, rows and line breaks on lines of their own.
    /// </summary>
    public class MvHtmlViewer : MvWindow
    {
        /// <summary>
        /// The Mono.Runtime type exists only under Mono.
        /// </summary>
        private static readonly bool noBrowserEngine = Type.GetType("Mono.Runtime") != null;
        private Control view;
        private string htmlDocument;

        public MvHtmlViewer()
        {
            if (noBrowserEngine)
            {
                TextBox text = new TextBox();
                text.Multiline = true;
                text.ReadOnly = true;
                text.ScrollBars = ScrollBars.Vertical;
                view = text;
            }
            else
                view = new WebBrowser();
            view.Dock = DockStyle.Fill;
            Controls.Add(view);
        }

        public string HtmlDocument
        {
            get { return htmlDocument; }
            set
            {
                htmlDocument = value;
                if (view is WebBrowser)
                    (view as WebBrowser).DocumentText = value;
                else
                {
                    // Head, script and style are removed with their contents, so their text never
                    // shows. Whitespace collapses before line breaks are inserted, so the breaks
                    // survive. Entities are decoded after the tags are stripped, so a decoded "<"
                    // is not taken for a tag.
                    string text = Regex.Replace(value, @"<(head|script|style)[^>]*>.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    text = Regex.Replace(Regex.Replace(text, @"\s+", " "), @"<(br|/p|/h\d|/tr|/li|/div)[^>]*>\s*", "\r\n", RegexOptions.IgnoreCase);
                    view.Text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
                }
            }
        }

        public override bool IsAllowRunFunction(Function functionName)
        {
            return true;
        }
    }
}
