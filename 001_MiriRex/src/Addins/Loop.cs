/*
 * Runs a named function repeatedly through GS.Executor, either a fixed number of times or for as
 * long as a registry value keeps the text it had when the loop started. Before every call the
 * zero-based pass number is written to a registry key so the called function can read it. In
 * condition mode the called function has to change the watched registry value, or the loop does
 * not end.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Addins
{
    /// <summary>
    /// It can call a function some times
    /// </summary>
    class Loop : IAction
    {
        public void Run(Dictionary<string, object> inputParams)
        {
            string function = "";
            int iterations = -1;
            string conditionRegKey = "";
            string regValueToCheck="";
            // Registry key that receives the pass number unless loop_counter_key overrides it.
            string loopCounterKey = "LoopCounter";

            if (inputParams.ContainsKey("function"))
            {
                function = inputParams["function"].ToString();
            }
            else
            {
                GS.Logger.Add("In loop addin function param is missing.",LogLevel.ERROR);
                return;
            }

            if (inputParams.ContainsKey("loop_counter_key"))
            {
                loopCounterKey = inputParams["loop_counter_key"].ToString();
            }
            if (inputParams.ContainsKey("iteration_number"))
            {
                // A value that is not an integer makes Convert.ToInt32 throw out of Run; -1 counts
                // as "not given".
                iterations = Convert.ToInt32(inputParams["iteration_number"].ToString());
            }
            
            if (inputParams.ContainsKey("condition_reg_key"))
            {
                conditionRegKey = Convert.ToString(inputParams["condition_reg_key"]);
            }

            // At least one of a count or a condition key is required; when both are given, the
            // condition mode below takes precedence.
            if (iterations == -1 && conditionRegKey=="")
            {
                GS.Logger.Add("In loop addin the iteration_number and the coundition_reg_key parameters are missing.", LogLevel.ERROR);
                return;
            }
            
            if (conditionRegKey == "")
            {
                // With a count of zero or less the function is never called.
                for (int i = 0; i < iterations; i++)
                {
                    GS.RegistryHandler.Set(loopCounterKey, i.ToString());

                    GS.Executor.RunFunction(function);
                }
            }
            else
            {
                // The watched value is captured once, lower-cased, and the loop repeats while the
                // current value still matches it case-insensitively.
                regValueToCheck = GS.RegistryHandler.Get(conditionRegKey).ToString().ToLower();
                int loopCounter = 0;
                while (GS.RegistryHandler.Get(conditionRegKey).ToString().ToLower() == regValueToCheck)
                {
                    GS.RegistryHandler.Set(loopCounterKey, loopCounter.ToString());
                    GS.Executor.RunFunction(function);
                    loopCounter++;
                }
            }
        }
    }
}
