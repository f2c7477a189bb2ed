/*
 * Contract for storing and reading objects by string key, and for evaluating a piece of text.
 */
using System;

namespace LorleRen.MiriRex.MvInterface
{
    public interface IRegistryHandler
    {
        void Set(string key, Object value);

        Object Get(string key);

        string Eval(string text);
    }
}
