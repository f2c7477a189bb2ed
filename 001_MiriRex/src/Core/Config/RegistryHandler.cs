/*
 * Exposes the program-wide Program.globalState store through IRegistryHandler, reading and writing
 * entries by key, and hands Eval text to RegistryString.Eval.
 */
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    public class RegistryHandler : IRegistryHandler
    {
        #region IRegistryHandler Members

        public void Set(string key, object value)
        {
            Program.globalState[key] = value;
        }

        public object Get(string key)
        {

            return Program.globalState[key];
        }
        public string Eval(string text)
        {
            return RegistryString.Eval(text);
        }
        #endregion
    }
}
