/*
 * Supplies the date data type. The factory ignores its parameters and returns a field type that
 * wraps values in DateCell grid cells, stores a missing value as -1 in place of ticks, and writes
 * SQL literals as quoted yyyy-MM-dd strings.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.CellTypes;

namespace LorleRen.MiriRex.StdLib.DataTypes
{
    class Date : IDataTypeFactory
    {
        #region IDataTypeFactory Members

        /// <summary>
        /// Params is never read, so every call returns a new field type with the same behaviour.
        /// </summary>
        public IDataType CreateDataType(Dictionary<string, object> Params)
        {
            return new FieldType();
        }

        #endregion

        class FieldType : IDataType
        {
            private const int defaultFieldWidth = 10; //"yyyy-mm-dd";

            #region IDataType Members

            public IDataHandler CreateHandler()
            {
                // An empty handler starts as a DateCell holding -1 in place of ticks, the same
                // marker CreateGridCell uses for a missing value.
                return new DateCell(-1, this);
            }

            public List<string> ParameterNames
            {
                get { return new List<string>(); }
            }

            public string Parameter(string name)
            {
                return "";
            }

            public int DefaultFieldWidth
            {
                get { return defaultFieldWidth; }
            }

            public object CreateGridCell(object value)
            {
                // Both null and database null become the -1 cell. Any other value goes through
                // Convert.ToDateTime, which throws if it cannot be read as a date.
                if (value != System.DBNull.Value && value != null)
                    return new DateCell(Convert.ToDateTime(value).Ticks, this);

                return new DateCell(-1, this);
            }

            public string SqlString(object value)
            {
                // Expects a DateCell or null. The quoted result uses only the date part, so a time
                // of day stored in the cell is not written.
                if (value == null || (value as DateCell).Value == null)
                    return "NULL";
                else if (value is System.DateTime)
                    return "'" + ((System.DateTime)(value as DateCell).Value).ToString("yyyy-MM-dd") + "'";
                else
                    return "'" + ((System.DateTime)(value as DateCell).Value).ToString("yyyy-MM-dd") + "'";
            }




            object IDataType.Parameter(string name)
            {
                throw new Exception("The method or operation is not implemented.");
            }
            #endregion
        }
    }
}
