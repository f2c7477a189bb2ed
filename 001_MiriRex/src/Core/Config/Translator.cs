/*
 * Supplies display texts through ITranslator. No translation table is held, so the key is ignored
 * and the default text comes back, formatted when parameters are given. The available languages
 * sit in a static list that CreateLanguages seeds with English.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// Gives the texts of the program in the chosen language. The configuration holds no
    /// translations, so a text is its default value, formatted with its parameters.
    /// </summary>
    public class Translator : ITranslator
    {
        public class Language
        {
            public Language(string code, string name, string nativeName)
            {
                Code = code;
                Name = name;
                NativeName = nativeName;
            }

            public string Code { get; private set; }
            public string Name { get; private set; }
            public string NativeName { get; private set; }

            /// <summary>
            /// Returns the native name, so a Language shown as text reads in its own language.
            /// </summary>
            public override string ToString()
            {
                return NativeName;
            }
        }

        public static List<Language> Languages = new List<Language>();

        private Language language;

        public Translator(Language language)
        {
            this.language = language;
        }

        public Language CurrentLanguage
        {
            get { return language; }
        }

        public static void CreateLanguages()
        {
            // Seeds English only when the list is empty, so repeated calls add no duplicates.
            if (Languages.Count == 0)
                Languages.Add(new Language("EN", "English", "English"));
        }

        public static object ToLanguage(string key, string defaultValue, params object[] parameters)
        {
            // Without parameters the default is returned as is, and braces in it are not parsed.
            // With parameters, "Action '{0}' not found" and "save" give "Action 'save' not found".
            if (parameters == null || parameters.Length == 0)
                return defaultValue;
            return String.Format(defaultValue, parameters);
        }

        public string Translate(string key, string defaultValue, params string[] parameters)
        {
            // The string[] is passed as the object[] params array itself, so its items become the
            // format arguments and null stays null.
            return ToLanguage(key, defaultValue, parameters).ToString();
        }
    }
}
