/*
 * Loads plugin library descriptors and registers the actions and data types they declare. The
 * public ReadLibXmls finds libdef.xml in the config directory, and GetXmlNames takes the distinct
 * path attributes from it. The private overload opens each named descriptor, either an embedded
 * resource for the five built-in libraries or a file in the config directory. Each addin element
 * is resolved to a Type and turned into an instance by ActionCreator. The instance is added to the
 * caller's dictionaries under library name, dot, addin name. An exception inside a descriptor is
 * logged and ends processing of that descriptor only.
 */
using System.IO;
using System.Xml;
using LorleRen.MiriRex.MvInterface;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LorleRen.MiriRex.Core.Config
{
	public class LibReader
	{
		public static void ReadLibXmls(ref Dictionary<string, IAction> actions, ref Dictionary<string, LorleRen.MiriRex.MvInterface.IDataTypeFactory> dataTypes)
		{
			// A missing libdef.xml throws ConfigException before anything is registered, rather
			// than being logged.
			string configFile = LoginSettings.ConfigDir + @"\libdef.xml";
			if (!File.Exists(configFile))
                throw ConfigException.FileNotFound(configFile);
			List<string> xmlNames = GetXmlNames(configFile);
			ReadLibXmls(xmlNames, ref actions, ref dataTypes);
		}
		private static void ReadLibXmls(List<string> xmlsToLoad, ref Dictionary<string, IAction> actions, ref Dictionary<string, LorleRen.MiriRex.MvInterface.IDataTypeFactory> dataTypes)
		{
			foreach (string xml in xmlsToLoad)
			{
				Assembly alib = Assembly.GetExecutingAssembly();
				Type t = null;
				Stream file = null;
				XmlDocument doc = new XmlDocument();
				// The five built-in names are read from resources embedded in this assembly. Any
				// other name must be a file in the config directory; a name matching neither
				// leaves file null, and the entry is skipped.
				if (xml == "synclib.xml") file = alib.GetManifestResourceStream("MiriRex.SyncLib.xml");
				else if (xml == "stdlib.xml") file = alib.GetManifestResourceStream("MiriRex.stdlib.xml");
				else if (xml == "conditionlib.xml") file = alib.GetManifestResourceStream("MiriRex.conditionlib.xml");
				else if (xml == "looplib.xml") file = alib.GetManifestResourceStream("MiriRex.looplib.xml");
				else if (xml == "mathlib.xml") file = alib.GetManifestResourceStream("MiriRex.mathlib.xml");
				else if (File.Exists(LoginSettings.ConfigDir + @"\" + xml)) file = new StreamReader(LoginSettings.ConfigDir + @"\" + xml).BaseStream;
				if (file != null)
				{
					try
					{
						doc.Load(file);
						// The root must be a library element with a name attribute; if either is
						// absent, the resulting exception reaches the catch below and the whole
						// descriptor is skipped.
						XmlElement root = doc["library"];
						string name = "";
						string ns = "";
						string fileName = null;
						name = root.Attributes["name"].Value;
						if (root.Attributes["namespace"] != null) ns = root.Attributes["namespace"].Value;
						// External libraries need a path attribute naming their assembly under
						// CoreDir. Built-in ones keep the executing assembly already held in alib.
						if (root.Attributes["path"] != null)
							fileName = root.Attributes["path"].Value;
						else if (xml != "synclib.xml" && xml != "stdlib.xml" && xml != "conditionlib.xml" && xml != "mathlib.xml" && xml != "looplib.xml")
						{
							Program.Log.Add(String.Format("The path of the lib {0} does not exist", name), LogLevel.NOK);
							continue;
						}

						if (xml != "synclib.xml" && xml != "stdlib.xml" && xml != "conditionlib.xml" && xml != "mathlib.xml" && xml != "looplib.xml")
							alib = Assembly.LoadFrom(LoginSettings.CoreDir + @"\" + fileName);
						foreach (XmlNode node in root.ChildNodes)
						{
							if (node.LocalName == "addin")
							{
								string type = null;
								string aname = null;
								string atypename = null;
								string warnMessage = null;
								bool warnAtStartup = false;
								if (node.Attributes["type"] != null)
									type = node.Attributes["type"].Value;

								if (!String.IsNullOrEmpty(type))
								{
									if (node.Attributes["name"] != null)
										aname = node.Attributes["name"].Value;

									if (node.Attributes["class"] != null)
										atypename = node.Attributes["class"].Value;

									if (node.Attributes["warnatstart"] != null)
										warnAtStartup = (node.Attributes["warnatstart"].Value.ToLower() == "true");

									if (node.Attributes["warnmessage"] != null)
										warnMessage = node.Attributes["warnmessage"].Value;


									// The type attribute is compared case-insensitively. Values
									// other than action and datatype are ignored, as are addin
									// elements with no type.
									switch (type.ToLower())
									{

										case "action":
											t = null;
											if (alib != null)
											{
												// A class name without a dot is taken as relative to
												// the library namespace: namespace A.B with class C
												// becomes A.B.C. A missing class attribute makes
												// IndexOf throw, which aborts this descriptor.
												if (atypename.IndexOf('.') == -1)
												{
													atypename = ns + '.' + atypename;
												}
												t = alib.GetType(atypename);
												IAction a = ActionCreator.CreateAction(t, warnAtStartup, warnMessage);
												if (a != null)
												{
													// Keys join library and addin names, so library math
													// with addin Add gives math.Add. Dictionary.Add
													// throws on a repeated key, and through the catch
													// that stops the rest of this descriptor.
													actions.Add(name + "." + aname, a);
												}
											}
											break;
										case "datatype":
											Type dt = null;
											if (alib != null)
											{
												if (atypename.IndexOf('.') == -1)
												{
													atypename = ns + '.' + atypename;
												}
												dt = alib.GetType(atypename);
												IDataTypeFactory adt = ActionCreator.CreateDataType(dt, warnAtStartup, warnMessage);
												if (adt != null)
												{
													dataTypes.Add(name + "." + aname, adt);
												}
												else
												{
													Program.Log.Add("The dataType is null", LogLevel.WARNING);
												}
											}
											break;

									}
								}
							}
						}
					}
					catch (Exception e)
					{
						Program.Log.Add(e, LogLevel.NOK);
					}
				}
				if (file != null)
					file.Close();
			}
		}
		/// <summary>
		/// Collects the path attribute of each non-comment child of the root. The first occurrence
		/// of each path is kept in document order, and children without a path are ignored.
		/// </summary>
		private static List<string> GetXmlNames(string configFilePath)
		{
			List<string> plugins = new List<string>();

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(configFilePath);
			}
			catch (Exception e)
			{
				Program.Log.Add(e, LogLevel.NOK);
			}
			foreach (XmlNode pluginnode in doc.DocumentElement.ChildNodes)
			{
				if (pluginnode.NodeType != XmlNodeType.Comment)
				{
					string pluginpath = null;
					if (pluginnode.Attributes["path"] != null)
						pluginpath = pluginnode.Attributes["path"].Value;
					string alias = null;
					if (pluginnode.Attributes["allias"] != null)
						alias = pluginnode.Attributes["allias"].Value;

					if (pluginpath != null)
						if (!plugins.Contains(pluginpath))
							plugins.Add(pluginpath);
				}
			}
			return plugins;
		}
	}
}
