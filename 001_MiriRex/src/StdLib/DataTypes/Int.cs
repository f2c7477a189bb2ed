/*
 * Supplies the integer data type. The factory ignores its parameters and returns a new FieldType,
 * which wraps values in IntCell instances and renders them as SQL text.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.CellTypes;

namespace LorleRen.MiriRex.StdLib.DataTypes {
    // Int

    internal class Int : IDataTypeFactory {
        
        // CreateDataType
        public IDataType CreateDataType(Dictionary<string, object> Params) {
            return new FieldType(); 
        }

        private class FieldType : IDataType {
            private const int defaultFieldWidth = 4;

            // CreateHandler
            public IDataHandler CreateHandler() { return new IntCell(null, this); }

            // DefaultFieldWidth
            public int DefaultFieldWidth { get { return defaultFieldWidth; } }

            // CreateGridCell
            public object CreateGridCell(object value) {
                // DBNull and null both become an IntCell with null text, so database nulls and
                // missing values look the same to the grid.
                if (value == DBNull.Value || value == null)
                {
                    return new IntCell(null, this);
                }
                return new IntCell(value.ToString(), this);
            }

            // SqlString
            public string SqlString(object value) {
                // Empty text gives the NULL keyword. Any other value is emitted as its ToString
                // text without quotes; for example, 42 becomes 42.
                if ( value.ToString() == "" )
                    return "NULL";

                return value.ToString();
            }

            // ParameterNames
            public List<string> ParameterNames {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            // Parameter
            public object Parameter(string name) {
                throw new Exception("The method or operation is not implemented.");
            }

        } // class FieldType            
 
    }

} // namespace
