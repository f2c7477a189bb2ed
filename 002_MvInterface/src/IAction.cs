/*
 * Contract for a runnable action that receives its inputs as a string-keyed dictionary, such as
 * ActionDescriptor.Parameters.
 */
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface
{
    public interface IAction
    {
        void Run(Dictionary<string, object> parameters);
    }
}
