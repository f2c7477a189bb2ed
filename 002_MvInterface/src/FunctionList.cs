/*
 * Stores Function objects under their name lowercased with ToLower, so lookups ignore letter case:
 * "Save" and "SAVE" both map to the key "save".
 */
using System;
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface
{
    public class FunctionList
    {
        private Dictionary<string, Function> functions;

        public FunctionList()
        {
            functions = new Dictionary<string, Function>();
        }

        /// <summary>
        /// A null function is ignored, and so is a function whose lowercased name is already
        /// stored, so the first one added wins. Name must not be null, because ToLower is called on
        /// it.
        /// </summary>
        public void AddFunction(Function function)
        {
            if (function == null)
                return;

            if (functions.ContainsKey(function.Name.ToLower()))
                return;

            functions.Add(function.Name.ToLower(), function);
        }

        public Function GetFunction(string name)
        {
            if (functions.ContainsKey(name.ToLower()))
                return functions[name.ToLower()];

            return null;
        }

        /// <summary>
        /// Unlike GetFunction and RemoveFunction, this checks for a null or empty name and returns
        /// false instead of calling ToLower on it.
        /// </summary>
        public bool IsFunction(string name)
        {
            return (!string.IsNullOrEmpty(name) && functions.ContainsKey(name.ToLower()));
        }

        /// <summary>
        /// Returns the lowercased keys rather than the original Name values, and returns null
        /// instead of an empty array when the list is empty.
        /// </summary>
        public string[] GetFunctionNames()
        {
            string[] keys = null;

            if (functions.Keys.Count > 0)
                keys = new string[functions.Keys.Count];
            else
                return keys;

            int i = 0;
            foreach (string k in functions.Keys)
                keys[i++] = k;

            return keys;
        }

        public void RemoveFunction(string name)
        {
            if (functions.ContainsKey(name.ToLower()))
                functions.Remove(name.ToLower());
        }
    }
}
