/*
 * Supplies the photo data type. The factory ignores its input and returns a DataType whose
 * handlers are PhotoCell instances. That type has a default field width of 4 and no parameters:
 * ParameterNames is null and every name lookup returns null.
 */
using System.Collections.Generic;

using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.Addins.DataTypes;

namespace LorleRen.MiriRex.Addins
{
    public class Photo : IDataTypeFactory
    {
        #region IDataTypeFactory Members

        public IDataType CreateDataType(Dictionary<string, object> inputParams)
        {
            return new DataType();
        }

        #endregion

        public class DataType : IDataType
        {
            #region IDataType Members

            public IDataHandler CreateHandler()
            {
                return new PhotoCell();
            }

            public int DefaultFieldWidth
            {
                get { return 4; }
            }

            public object Parameter(string name)
            {
                return null;
            }

            public List<string> ParameterNames
            {
                get { return null; }
            }
            #endregion
        }
    }
}
