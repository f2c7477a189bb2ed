/*
 * A data type factory that ignores its parameters and returns a new field type on every call. That
 * field type edits values through a TextEditorCell, reports a default width of 3 and exposes no
 * parameters: it returns an empty name list and null for any parameter name.
 */
using LorleRen.MiriRex.MvInterface;
using System.Collections.Generic;

using LorleRen.MiriRex.StdLib.CellTypes;




namespace LorleRen.MiriRex.StdLib.DataTypes
{
    class Id: IDataTypeFactory
    {



        #region IdtypeFactory Members

        public IDataType CreateDataType(Dictionary<string, object> Params)
        {
            return new FieldType();
        }

        #endregion

        private class FieldType : IDataType
        {
            private const int defaultFieldWith = 3;

            #region IDataType Members

            public LorleRen.MiriRex.MvInterface.IDataHandler CreateHandler()
            {
                return new TextEditorCell(null, this);
            }

            public int DefaultFieldWidth
            {
                get { return defaultFieldWith; }
            }

            public List<string> ParameterNames
            {
                get
                {
                    // A new empty list is returned on each call, so a caller that changes it does
                    // not affect the type.
                    return new List<string>();
                }
            }

            public object Parameter(string name)
            {
                return null;
            }

            #endregion



        }

    }
}
