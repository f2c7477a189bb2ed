/*
 * Pairs an action object with a name and a string-keyed parameter dictionary, which has the same
 * shape that IAction.Run receives. Small guarded wrappers add, read, test and remove parameters
 * one key at a time.
 */
using System;
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface
{
    /// <summary>
    /// This class describes a descriptor for an action. Stores its name and parameters.
    /// </summary>
    public class ActionDescriptor
    {
        private string name;
        private IAction action;
        private Dictionary<string, object> paramters;

        public ActionDescriptor()
        {
            paramters = new Dictionary<string,object>();
        }

        public IAction Action
        {
            get { return action; }
            set { action = value; }
        }

        /// <summary>
        /// Adding under a key that already exists is ignored, so the first value stays; adding
        /// "mode"="a" and then "mode"="b" keeps "a".
        /// </summary>
        public void AddParameter(string key, string value)
        {
            if (paramters.ContainsKey(key))
                return;

            paramters.Add(key,  value);
        }

        public Dictionary<string, object> Parameters
        {
            get { return paramters; }
            set { paramters = value; }
        }

        /// <summary>
        /// Returns null, not an empty array, when there are no parameters; otherwise copies the
        /// current keys into a new array.
        /// </summary>
        public string[] GetKeys()
        {
            string[] keys = null;

            if (paramters.Keys.Count > 0)
                keys = new string[paramters.Keys.Count];
            else
                return keys;

            int i = 0;
            foreach (string k in paramters.Keys)
                keys[i++] = k;

            return keys;
        }

        /// <summary>
        /// Returns null both for a missing key and for a key whose stored value is null, so callers
        /// cannot tell the two apart here.
        /// </summary>
        public object GetParameters(string key)
        {
            if (paramters.ContainsKey(key))
                return paramters[key];

            return null;
        }

        public bool IsParameter(string key)
        {
            return paramters.ContainsKey(key);
        }

        public void RemoveParameter(string key)
        {
            if (paramters.ContainsKey(key))
                paramters.Remove(key);
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
