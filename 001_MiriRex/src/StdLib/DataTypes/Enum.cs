/*
 * Builds list fields from fixed pairs in the field's parameters instead of a query. FieldType
 * reuses Combo.DataType's pairs, captions and values, and so its ListCell handler.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.DataTypes
{
    /// <summary>
    /// List field with fixed pairs: &lt;param name="values"&gt;&lt;entry key="1" value="text"/&gt;...&lt;/param&gt;
    /// </summary>
    class Enum : IDataTypeFactory
    {
        public IDataType CreateDataType(Dictionary<string, object> Params)
        {
            return new FieldType(Params);
        }

        public class FieldType : Combo.DataType
        {
            /// <summary>
            /// The base parameterless constructor runs, so no query is made even when "sql" is
            /// present.
            /// </summary>
            public FieldType(Dictionary<string, object> Params)
            {
                parameters = Params;
                // Ignored unless it is a Dictionary<string, string>; a key that isn't an integer
                // makes Convert.ToInt32 throw a FormatException.
                if (Params.ContainsKey("values") && Params["values"] is Dictionary<string, string>)
                    foreach (KeyValuePair<string, string> pair in (Dictionary<string, string>)Params["values"])
                        AddPair(Convert.ToInt32(pair.Key), pair.Value);
            }
        }
    }
}
