/*
 * Reads appdef.xml from the configuration directory and builds a Context from it. The functions
 * element becomes a function list, an optional events element becomes an event list bound to those
 * functions, and each registry entry is written into the global state as a name/value pair. If the
 * file cannot be loaded, the exception is logged and null is returned instead of a Context, so
 * callers must handle null. StartWindow is a window that allows every function, and
 * ConfigException carries the file and line of a configuration error.
 */
using System;
using System.IO;

using System.Xml;

using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib;
using LorleRen.MiriRex.StdLib.UI;

namespace LorleRen.MiriRex.Core.Config {
    internal class StartWindow : MvWindow {

        // StartWindow
        internal StartWindow(Context context, MvInterface.Environment environment) : base(context, environment) 
        {
        }

        // IsAllowRunFunction
        public override bool IsAllowRunFunction(Function functionName) 
        {
            return true; // Teljes joga van v a startpanelnak
        }

    }

    internal class AppDefReader {

        internal static Context CreateAppdef(IGlobalState globalState) {

            string appDefFileName = LoginSettings.ConfigDir + @"\" + "appdef.xml";
            FunctionList fList = null;
            // Never assigned here, so the returned Context always receives null as its core
            // function list.
            FunctionList coreFunctionList = null;
            EventList evList = null;

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // refers to.
            doc.XmlResolver = null;

            try {
                doc.Load(appDefFileName);
            }
            catch (Exception exc) {
                Program.Log.Add( exc, LogLevel.Error );
                return null;
            }

            // The cast requires the passed state to be the concrete Global type; any other
            // implementation throws InvalidCastException here.
            fList = FunctionReader.GetFunctionList(doc.DocumentElement["functions"], ((Global) globalState).Actions );
            evList = new EventList();
            if (doc.DocumentElement["events"] != null)
                PanelReader.ReadEvents(doc.DocumentElement["events"], fList, null, ref evList);

            // Registry values are applied only after functions and events are read, and a missing
            // registry element is skipped inside SetRegValues.
            SetRegValues(doc.DocumentElement["registry"], globalState);
            
            return new Context( fList, coreFunctionList, evList );
        }

        private static void SetRegValues( XmlElement element, IGlobalState globalState )
        {
            if ( element != null ) {
                foreach ( XmlNode node in element.ChildNodes ) {
                    // Comment nodes are skipped, and the rest are applied in document order. Every
                    // other child must carry both name and value attributes, or reading them
                    // throws.
                    if ( node.NodeType == XmlNodeType.Comment )
                        continue;
                    string name  = node.Attributes[ "name" ].Value;
                    string value = node.Attributes[ "value" ].Value;
                    globalState[ name ] = value;
                }
            }
        }

    }

    

	/// <summary>
	/// Konfigurciban fellp hibk.
	/// </summary>
	internal class ConfigException : Exception
	{
		public string configFileName;	// Hibt okoz konfigurcis fjl neve
		public string configFilePath;	// Hibt okoz konfigurcis fjl elrsi tja
		/// <summary>
		/// Stays -1 when the message-only constructor is used, meaning no line number is known.
		/// </summary>
		public int	lineNo = -1;			// Hibt kivlt konfigurcis fjl sorszma

		// ConfigException
		public ConfigException(string configFile, int lineNo, string message) : base(message) 
		{
			this.configFileName = configFile;
			this.lineNo			= lineNo;
		}

		// ConfigException
		public ConfigException(string message) : base(message) 
		{
            configFileName = null;
		}

		// FileNotFound
		// Nincs meg a fjl
		public static ConfigException FileNotFound( string fileName )
		{
			return new ConfigException( Translator.ToLanguage( "Core.Config.Exception.FileNotFound", "File '{0}' not found" , fileName ).ToString() );
		}

		// DirecoryNotFound
		// Nincs meg a knyvtr
		public static ConfigException DirecoryNotFound(string dirName)
		{
			return new ConfigException(Translator.ToLanguage("Core.Config.Exception.DirectoryNotFound", "Directory '{0}' not found", dirName).ToString());
		}
	}
}
