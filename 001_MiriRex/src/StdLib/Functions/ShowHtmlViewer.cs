/*
 * Loads HTML either from a file under the project's files folder or from one database cell, turns
 * inline background-image styles into background attributes with file URLs, and shows the result
 * in an HTML viewer window. Run fills static fields for the path, content and caption, and Start
 * reads them, so Start relies on Run having set them first. Because the caption is static and only
 * assigned when given, a call without a caption reuses the previous one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using System.IO;
using System.Text;

namespace LorleRen.MiriRex.StdLib.Functions
{
    public class ShowHtmlViewer : IAction
    {
        private static string execPath;
        private static string htmlContent;
        private static string windowCaption;
        private static System.Threading.Thread browserThread;

        public void Run(Dictionary<string, object> parameters)
        {
            // Example: appdir "\App" and projectname "Demo" give "\App\files\Demo\".
            execPath = Program.globalState["appdir"] + @"\files\" + Program.globalState["projectname"] + @"\";

            if (!parameters.ContainsKey("source"))
                throw new Exception("std.show_html_viewer: source parameter not found");

            htmlContent = string.Empty;

            if (parameters.ContainsKey("caption"))
                windowCaption = parameters["caption"].ToString();

            if (parameters["source"].ToString().ToLower() == "file")
            {
                if (!parameters.ContainsKey("filename"))
                    throw new Exception("std.show_html_viewer: source parameter not found");
                string file = execPath + parameters["filename"].ToString();
                if (!File.Exists(file))
                    throw new Exception("std.show_html_viewer: file not found");

                // Files are decoded with code page 1252, not UTF-8.
                StreamReader sr = new StreamReader(file, Encoding.GetEncoding(1252));
                htmlContent = sr.ReadToEnd();
                sr.Close();
            }
            else if (parameters["source"].ToString().ToLower() == "db")
            {
                IDataReader myreader = null;
                try
                {
                    // Identifiers have ] doubled and the id value has ' doubled, so idvalue it's
                    // becomes 'it''s'; a missing field, table, idfieldname or idvalue key throws
                    // inside the try and is only logged, leaving the content empty while the
                    // viewer still opens.
                    myreader = GS.DatabaseConnection.ExecuteReader(String.Format("SELECT [{0}] FROM [{1}] WHERE [{2}] = '{3}'", parameters["field"].ToString().Replace("]", "]]"), parameters["table"].ToString().Replace("]", "]]"), parameters["idfieldname"].ToString().Replace("]", "]]"), parameters["idvalue"].ToString().Replace("'", "''")));
                    if (myreader.Read())
                        htmlContent = myreader[0].ToString();                    
                }
                catch (Exception e)
                {
                    GS.Logger.Add(e, LogLevel.Error);
                }
                finally
                {
                    if (myreader != null)
                        myreader.Close();
                }
            }
            else
                throw new Exception("std.show_html_viewer: source parameter not found");

            Start();
        }

        private void Start()
        {
            global::MiriRex.StdLib.UI.MvHtmlViewer mvHtmlViewer = new global::MiriRex.StdLib.UI.MvHtmlViewer();
            mvHtmlViewer.HtmlDocument = Regex.Replace(htmlContent, "style=\"background-image:url\\('(.+?)'\\)\"", "background=\"file:///" + execPath.Substring(1) + "$1\"", RegexOptions.IgnoreCase);
            if (!string.IsNullOrEmpty(windowCaption))
                mvHtmlViewer.Name = windowCaption;

            GS.WindowManager.ShowWindow(mvHtmlViewer);
        }
    }
}
