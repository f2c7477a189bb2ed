/*
 * Slider fields read min, max and step from the field's parameters, converting each with
 * Global.ConvertToDouble after ToString. The whole dictionary is kept for ParameterNames and
 * Parameter, and each SliderCell gets the data type.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.CellTypes;

namespace LorleRen.MiriRex.StdLib.DataTypes
{
    /// <summary>
    /// Number field edited with a slider: parameters min, max and step.
    /// </summary>
    class Slider : IDataTypeFactory
    {
        public IDataType CreateDataType(Dictionary<string, object> Params)
        {
            return new DataType(Params);
        }

        public class DataType : IDataType
        {
            /// <summary>
            /// Defaults for parameters left out. Each value is kept as given; the constructor
            /// doesn't compare min with max or check step.
            /// </summary>
            public double minValue = 0;
            public double maxValue = 100;
            public double step = 1;
            private Dictionary<string, object> parameters;

            public DataType(Dictionary<string, object> Params)
            {
                parameters = Params;
                // ToString first, so the parameter may be any object whose text
                // Global.ConvertToDouble accepts.
                if (Params.ContainsKey("min"))
                    minValue = Global.ConvertToDouble(Params["min"].ToString());
                if (Params.ContainsKey("max"))
                    maxValue = Global.ConvertToDouble(Params["max"].ToString());
                if (Params.ContainsKey("step"))
                    step = Global.ConvertToDouble(Params["step"].ToString());
            }

            public IDataHandler CreateHandler()
            {
                return new SliderCell(this);
            }

            public int DefaultFieldWidth
            {
                get { return 5; }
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
}
