/*
 * An action that runs a named function through GS.Executor, taking the name from the function
 * entry of its parameter dictionary.
 */
using System.Collections.Generic;

using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.UI;
using LorleRen.MiriRex.Core.Config;

namespace LorleRen.MiriRex.StdLib.Functions
{
    public class RunFunction : IAction
    {
        #region IAction Members

        public void Run(Dictionary<string, object> parameters)
        {
            string parameterName = "function";
            // Does nothing when the key is absent or when its value's text is empty.
            if (parameters.ContainsKey(parameterName) && !string.IsNullOrEmpty(parameters[parameterName].ToString()))
            {
                GS.Executor.RunFunction(parameters[parameterName].ToString());
            }
        }

        #endregion
    }
}
