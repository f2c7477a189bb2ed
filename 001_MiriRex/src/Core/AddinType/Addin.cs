using System;
using System.Xml;

namespace LorleRen.MiriRex.Core.AddinType
{
    /// <summary>
    /// An add-in class loaded from a library: its methods are called by name through reflection.
    /// </summary>
    internal class Addin
    {
        private Type addinClass;
        private object instance;

        public Addin(Type addinClass, ref XmlTextReader reader, bool isStatic)
        {
            this.addinClass = addinClass;
            if (!isStatic)
                instance = Activator.CreateInstance(addinClass, true);
        }

        public object Execute(string method, Type[] argTypes, object[] args)
        {
            return addinClass.GetMethod(method, argTypes).Invoke(instance, args);
        }
    }
}
