/*
 * The File and Time factories share one FieldType that holds a default width and a delegate making
 * the cell handler; Time changes only those two. Params is ignored, so neither field type has
 * parameters: ParameterNames is empty and Parameter returns null.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.CellTypes;

namespace LorleRen.MiriRex.StdLib.DataTypes
{
    /// <summary>
    /// Field holding a file name (FileCell).
    /// </summary>
    class File : IDataTypeFactory
    {
        public virtual IDataType CreateDataType(Dictionary<string, object> Params)
        {
            // Width 10, and each FileCell starts with null text.
            return new FieldType(10, delegate(IDataType fieldType) { return new FileCell(null, fieldType); });
        }

        protected class FieldType : IDataType
        {
            private int defaultFieldWidth;
            /// <summary>
            /// Called with the FieldType itself, so each new cell knows its field type.
            /// </summary>
            private Func<IDataType, IDataHandler> createHandler;

            public FieldType(int defaultFieldWidth, Func<IDataType, IDataHandler> createHandler)
            {
                this.defaultFieldWidth = defaultFieldWidth;
                this.createHandler = createHandler;
            }

            public IDataHandler CreateHandler()
            {
                return createHandler(this);
            }

            public int DefaultFieldWidth
            {
                get { return defaultFieldWidth; }
            }

            public List<string> ParameterNames
            {
                get { return new List<string>(); }
            }

            public object Parameter(string name)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Time of day field edited on a clock face (TimeCell, TimeEditorCell).
    /// </summary>
    class Time : File
    {
        public override IDataType CreateDataType(Dictionary<string, object> Params)
        {
            // Width 5, and each cell starts at -1, which TimeCell treats as empty: its SqlString
            // gives NULL for a negative value.
            return new FieldType(5, delegate(IDataType fieldType) { return new TimeCell(-1, fieldType); });
        }
    }
}
