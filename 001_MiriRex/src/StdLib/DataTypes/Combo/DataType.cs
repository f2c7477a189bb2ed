/*
 * List data types map int keys to display texts. pairs holds them, and AddPair rebuilds captions
 * and values after each entry so that index i of both arrays names the same entry. The sql
 * constructor loads the pairs from the database as it runs, and CreateHandler gives the whole data
 * type to a ListCell.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.StdLib.CellTypes;

namespace LorleRen.MiriRex.StdLib.DataTypes.Combo
{
    public enum EditorType
    {
        Combo,
        Option
    }

    /// <summary>
    /// A key and its text in a ComboBox.
    /// </summary>
    public class ComboItem
    {
        /// <summary>
        /// ToString returns the text, so a ComboBox shows the text while Key carries the value.
        /// </summary>
        public int Key;
        private string text;

        public ComboItem(int key, string text)
        {
            this.Key = key;
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// List field: an int key shown by its text. The pairs come from the "sql" parameter
    /// (first column key, second column text); with a "condition" the editor lists only
    /// the rows that meet it. "editor" is combo (default) or option.
    /// </summary>
    public class DataType : IDataType, IDataTypeFactory
    {
        public EditorType EditorType = EditorType.Combo;
        /// <summary>
        /// Keys are ints boxed as objects; a repeated key overwrites the earlier text.
        /// </summary>
        public Dictionary<object, string> pairs = new Dictionary<object, string>();
        /// <summary>
        /// Set only when a condition is given: the sql followed by " WHERE " and the condition. The
        /// load below uses SqlCommand without it, so pairs holds every row.
        /// </summary>
        public string BaseSqlComand;
        public object SqlCommand;
        public string[] captions = new string[0];
        public object[] values = new object[0];
        protected Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// Used by subclasses such as Enum.FieldType, which set parameters and add their pairs
        /// themselves, with no query.
        /// </summary>
        public DataType()
        {
        }

        public DataType(Dictionary<string, object> parameters)
        {
            this.parameters = parameters;
            // Compared after ToLower, so any case of "option" works; every other value keeps
            // Combo.
            if (parameters.ContainsKey("editor") && parameters["editor"].ToString().ToLower() == "option")
                EditorType = EditorType.Option;
            if (parameters.ContainsKey("sql"))
            {
                SqlCommand = parameters["sql"].ToString();
                if (parameters.ContainsKey("condition"))
                    BaseSqlComand = SqlCommand + " WHERE " + parameters["condition"];
                // The query is passed through RegistryHandler.Eval before it runs. Column 0 is
                // converted to int and column 1 to string, and the reader is closed in finally
                // even when a conversion throws.
                IDataReader dr = GS.DatabaseConnection.ExecuteReader(GS.RegistryHandler.Eval((string)SqlCommand));
                try
                {
                    while (dr.Read())
                        AddPair(Convert.ToInt32(dr[0]), dr[1].ToString());
                }
                finally
                {
                    dr.Close();
                }
            }
        }

        protected void AddPair(int key, string text)
        {
            pairs[key] = text;
            // Dictionary Keys and Values enumerate in the same order, so captions[i] is always the
            // text of values[i].
            captions = new List<string>(pairs.Values).ToArray();
            values = new List<object>(pairs.Keys).ToArray();
        }

        public IDataType CreateDataType(Dictionary<string, object> inputParams)
        {
            return new DataType(inputParams);
        }

        public IDataHandler CreateHandler()
        {
            return new ListCell(this);
        }

        public int DefaultFieldWidth
        {
            get { return 10; }
        }

        public List<string> ParameterNames
        {
            get { return new List<string>(parameters.Keys); }
        }

        public object Parameter(string name)
        {
            // Returns null for a name not among the parameters.
            return parameters.ContainsKey(name) ? parameters[name] : null;
        }
    }
}
