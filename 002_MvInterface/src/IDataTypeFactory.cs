/*
 * Contract for building an IDataType from a string-keyed dictionary of input parameters.
 */
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface
{
    public interface IDataTypeFactory
    {
        IDataType CreateDataType(Dictionary<string, object> inputParams);
    }
}
