/*
 * Expands $[name] placeholders in a string with values looked up by name in Program.globalState.
 * RegistryString keeps the raw text and runs Eval on each conversion to string or call to
 * ToString, so lookups reflect the state at that moment rather than at construction.
 */
using System;

namespace LorleRen.MiriRex.Core
{
    public class RegistryString
    { 
        private string str;
        public RegistryString(string s)
        {
            str = s;
        }
        public static implicit operator string(RegistryString d)
        {
            return Eval(d.str);
        }
        public override string ToString()
        {
            return Eval(str);
        }
        /// <summary>
        /// Searches from the right with LastIndexOf and searches the whole string again after every
        /// edit, so a substituted value that itself contains $[ is expanded too. With
        /// globalState["x"] = "1", "a$[x]b" becomes "a1b". A name that looks up null is dropped,
        /// giving "ab". A "$[" with no closing bracket, or with an empty name, loses just those two
        /// characters. Null input or a null globalState returns the input unchanged.
        /// </summary>
        public static string Eval(string expr)
        {
            string result = expr;
            if ((expr != null) && (Program.globalState != null))
            {
                int i = -1;
                while ((i = result.LastIndexOf("$[")) != -1)
                {
                    if ((i == 0) && (result[i] != '\\'))
                    {
                        int j = result.Substring(i + 2).IndexOf("]");
                        if (j > 0)
                        {
                            if (Program.globalState[result.Substring(i + 2, j)] != null)
                                result = result.Substring(0, i) + Program.globalState[result.Substring(i + 2, j)] + result.Substring(i + 3 + j);
                            else
                                result = result.Substring(0, i) + result.Substring(i + 3 + j);
                        }
                        else
                            result = result.Substring(0, i) + result.Substring(i + 2);
                    }
                    else
                        if (((i - 1) >= 0) && (result[i - 1] != '\\'))
                        {
                            int j = result.Substring(i + 2).IndexOf("]");
                            if (j > 0)
                            {
                                if (Program.globalState[result.Substring(i + 2, j)] != null)
                                    result = result.Substring(0, i) + Program.globalState[result.Substring(i + 2, j)] + result.Substring(i + 3 + j);
                                else
                                    result = result.Substring(0, i) + result.Substring(i + 3 + j);
                            }
                            else
                                result = result.Substring(0, i) + result.Substring(i + 2);
                        }
                        else
                            result = result.Substring(0, i) + result.Substring(i + 1);

                }
                // Removes a single leading backslash from the final text, so "\[x]" ends as "[x]".
                if ((result != "") && (result[0] == '\\'))
                    result = result.Substring(1);
            }
            return result;
        }
    }
}
