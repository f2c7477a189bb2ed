/*
 * Contract for running work in a Context: handle an event by name, look up actions and functions,
 * and run each either by name or from an object that is already resolved.
 */
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface
{
    public interface IExecutor
    {
        void HandleEvent(string eventName);

        Context Context
        {
            get;
        }

        IAction GetAction(string actionName);

        Function GetFunction(string functionName);

        void RunAction(string actionName, Dictionary<string, object> parameters);

        void RunAction(ActionDescriptor actionDescriptor);

        void RunFunction(string functionName);

        void RunFunction(Function function);
    }
}
