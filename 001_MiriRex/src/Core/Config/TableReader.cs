/*
 * Loads the table definitions from tabledef.xml in the configured directory into a dictionary of
 * table descriptors, then checks whether the database named there can be reached and holds any
 * tables. ReadTables stores the passed Global in a static field first, because FillFieldDescriptor
 * looks up data types through it. ReadTable then builds each table with FillTableDescriptor and
 * ReadFields and links fields whose conditions refer to each other. Names of tables, fields and
 * pages are lowercased as they are read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LorleRen.MiriRex.MvInterface;
using System.IO;
using LorleRen.MiriRex.MvInterface.Database;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// Der Table Reader liest die Tabellendefinition ein.
    /// </summary>
    class TableReader
    {
        #region Internal Fields

        /// <summary>
        /// Set by ReadTables and read by FillFieldDescriptor, so it must hold the current Global
        /// before any field is filled.
        /// </summary>
        private static Global globalState;
        
        #endregion

        #region Internal Methods

        internal static void ReadTables(ref Dictionary<string, TableDescriptor> tables, Global global)
        {
            // Must come before ReadTable, since field parsing reads data types from globalState.
            globalState = global;
            string tableDefPath = LoginSettings.ConfigDir + "\\tabledef.xml";
            if (!File.Exists(tableDefPath))
                throw ConfigException.FileNotFound(tableDefPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(tableDefPath);
            
            // The database name comes from the name attribute of the root's "database" child,
            // which also holds the table definitions.
            globalState.dbName = xmlDoc.DocumentElement["database"].GetAttribute("name");
                
            ReadTable(xmlDoc.DocumentElement["database"], ref tables);
            // Any failure to connect or query is logged and treated like an empty schema:
            // Program.databaseExists becomes false. On success the connection stays in
            // globalState.connection.
            try {
                globalState.connection = globalState.DatabaseServer.Connect(globalState.dbName, LoginSettings.UserName, LoginSettings.Password);
                IDataReader reader = globalState.connection.ExecuteReader("SELECT * FROM Information_schema.tables");
                // No row from the information schema means no table exists yet, so databaseExists
                // is cleared.
                if (!reader.Read()) {
                    Program.databaseExists = false;
                }
            } catch(Exception e) {
                Program.Log.AddException(e);
                Program.databaseExists = false;
            }
            xmlDoc = null;
        }

        #endregion

        #region Private Methods
        private static void ReadTable(XmlElement element, ref Dictionary<string, TableDescriptor> tables)
        {
            foreach (XmlNode node in element.ChildNodes)
                if (node.NodeType != XmlNodeType.Comment)
                {
                    TableDescriptor descriptor = new TableDescriptor();
                    FillTableDescriptor(ref descriptor, node);
                    ReadFields(node, descriptor);
                    // If a table name occurs twice, the first descriptor stays in the dictionary.
                    // The later one is still parsed and its dependencies linked, but it is not
                    // stored.
                    if (!tables.ContainsKey(descriptor.Name))
                        tables.Add(descriptor.Name, descriptor);
                    foreach (FieldDescriptor field in descriptor.Fields)
                    {
                        // A condition that names another field of the same table as $[table.field]
                        // makes that field a dependency parent. Example: in table "orders", field
                        // "total" with condition "$[orders.qty] > 0" gets "qty" in its
                        // DependencyParentList, and "qty" gets "total" in its DependencyChildList.
                        if (field.Parameters.ContainsKey("condition"))
                        {
                            string condition = field.Parameters["condition"].ToString().ToLower();
                            
                            // The other fields are only scanned when the lowercased condition
                            // refers to this table at all.
                            if (condition.IndexOf("$[" + descriptor.Name.ToLower() + ".") > -1)
                                foreach (FieldDescriptor fieldCheck in descriptor.Fields)
                                {
                                    // A field is never linked to itself, even if its condition
                                    // names it.
                                    if (fieldCheck.Name.ToLower() != field.Name.ToLower())
                                    {
                                        if (condition.IndexOf("$[" + descriptor.Name.ToLower() + "." + fieldCheck.Name.ToLower() + "]") > -1)
                                        {
                                            fieldCheck.DependencyChildList.Add(field);
                                            field.DependencyParentList.Add(fieldCheck);
                                        }
                                    }
                                }
                        }
                    }
                }
        }

        private static void ReadFields(XmlNode node, TableDescriptor desc)
        {
            // Tracks field names already added, so a repeated name keeps only its first
            // definition.
            List<string> nameList = new List<string>();
            foreach (XmlNode child in node.ChildNodes)
                if (child.NodeType != XmlNodeType.Comment)
                {
                    // Children other than page and field elements are ignored.
                    if (child.Name == "page")
                        desc.Pages.Add(FillPage(child));
                    if (child.Name == "field")
                    {
                        FieldDescriptor descriptor = new FieldDescriptor();
                        FillFieldDescriptor(ref descriptor, child);
                        if (!nameList.Contains(descriptor.Name))
                        {
                            desc.Fields.Add(descriptor);
                            nameList.Add(descriptor.Name);
                        }
                    }
                }
        }

        private static TablePage FillPage(XmlNode node)
        {
            string name = "";
            string caption = "";
            if (node.Attributes["name"] != null)
                caption = name = node.Attributes["name"].Value.ToLower();
            if (node.Attributes["caption"] != null)
                caption = node.Attributes["caption"].Value;
            return new TablePage(name, caption);
        }

        private static void FillFieldDescriptor(ref FieldDescriptor descriptor, XmlNode node)
        {
            if (node.Attributes["name"] != null)
                descriptor.Name = node.Attributes["name"].Value.ToLower();
            if (node.Attributes["caption"] != null)
                descriptor.Caption = node.Attributes["caption"].Value;
            // The caption defaults to the name only when no caption was given or it is empty.
            if (string.IsNullOrEmpty(descriptor.Caption) && !string.IsNullOrEmpty(descriptor.Name))
                descriptor.Caption = descriptor.Name;
            // For visible, editable and required, any value other than "false" (case-insensitive)
            // means true. Key, filter and def_order below need exactly "true". So visible="no"
            // stays visible, but key="yes" does not make a key.
            if (node.Attributes["visible"] != null)
                descriptor.Visible = (node.Attributes["visible"].Value.ToLower() != "false");
            if (node.Attributes["page"] != null)
                descriptor.Page = node.Attributes["page"].Value.ToLower();
            if (node.Attributes["width"] != null)
                try
                {
                    // An empty or non-numeric width leaves Width unchanged instead of failing the
                    // whole load.
                    if (!string.IsNullOrEmpty(node.Attributes["width"].Value))
                        descriptor.Width = Int32.Parse(node.Attributes["width"].Value);
                }
                catch (Exception) { }

            if (node.Attributes["editable"] != null)
                descriptor.Editable = (node.Attributes["editable"].Value.ToLower() != "false");
            if (node.Attributes["required"] != null)
                descriptor.Required = (node.Attributes["required"].Value.ToLower() != "false");
            if (node.Attributes["key"] != null)
                descriptor.Key = (node.Attributes["key"].Value.ToLower() == "true");
            if (node.Attributes["filter"] != null)
                descriptor.Filter = (node.Attributes["filter"].Value.ToLower() == "true");
            if (node.Attributes["def_order"] != null)
                descriptor.DefaultOrder = (node.Attributes["def_order"].Value.ToLower() == "true");
            // A missing type element, or a data type name not registered in globalState.DataTypes,
            // leaves DataTypeFactory unset because the exception is swallowed.
            try
            {
                string datatype = node["type"].GetAttribute("name");
                descriptor.DataTypeFactory = globalState.DataTypes[datatype];
            }
            catch (Exception)
            { }
            descriptor.Parameters = GenericReaders.ReadParameters(node["type"]);
        }

        private static void FillTableDescriptor(ref TableDescriptor descriptor, XmlNode node)
        {
            if (node.Attributes["name"] != null)
                descriptor.Name = node.Attributes["name"].Value.ToLower();
            if (node.Attributes["caption"] != null)
                descriptor.Caption = node.Attributes["caption"].Value;
            if (node.Attributes["db_table"] != null)
                descriptor.DbTable = node.Attributes["db_table"].Value.ToLower();
            // DbTable falls back to the table name when db_table is absent or empty.
            if (string.IsNullOrEmpty(descriptor.DbTable))
                descriptor.DbTable = descriptor.Name;
            // View is set to null explicitly when the attribute is absent.
            if (node.Attributes["view"] != null)
                descriptor.View = node.Attributes["view"].Value;
            else
                descriptor.View = null;
            if (node.Attributes["next_key_addin"] != null)
                descriptor.NextKeyAddin = node.Attributes["next_key_addin"].Value;
            if (node.Attributes["auto_insert"] != null)
                descriptor.AutoInsert = (node.Attributes["auto_insert"].Value.ToLower() != "false");
            if (node.Attributes["auto_update"] != null)
                descriptor.AutoUpdate = (node.Attributes["auto_update"].Value.ToLower() != "false");
            if (node.Attributes["insert_command"] != null)
                descriptor.InsertCommand = node.Attributes["insert_command"].Value;
            if (node.Attributes["update_command"] != null)
                descriptor.UpdateCommand = node.Attributes["update_command"].Value;
        }
        #endregion
    }
}
