/*
 * Contract for a data type that creates IDataHandler instances, gives a default field width and
 * exposes named parameters.
 */
using System.Collections.Generic;


namespace LorleRen.MiriRex.MvInterface
{
    public interface IDataType
    {
        IDataHandler CreateHandler();

        int DefaultFieldWidth
        {
            get;
        }

        List<string> ParameterNames
        {
            get;
        }

        object Parameter(string name);
    }
}
