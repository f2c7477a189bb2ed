/*
 * Turns the child elements of an XML node into a parameter dictionary keyed by lowercased name.
 * Each value is the element's value attribute as a string, or, when that attribute is missing or
 * empty, a list or string map built from its nested entry elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    public class GenericReaders
    {
        public static Dictionary<string, object> ReadParameters(XmlNode node)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            foreach (XmlNode p in node.ChildNodes)
            {
                if (p.NodeType == XmlNodeType.Comment || p.Attributes["name"] == null || string.IsNullOrEmpty(p.Attributes["name"].Value))
                    continue;
                // Names are lowercased, so "Cols" and "cols" collide and the second one makes
                // parameters.Add throw.
                string name = p.Attributes["name"].Value.ToLower();
                object value = null;
                if (p.Attributes["value"] == null || string.IsNullOrEmpty(p.Attributes["value"].Value))
                {
                    foreach (XmlNode ch in p.ChildNodes)
                    {
                        if (ch.NodeType == XmlNodeType.Comment || ch.Name!="entry")
                            continue;
                        // The first entry element fixes the collection type for the whole
                        // parameter: without a key it is a List<string>, with a key a
                        // Dictionary<string, string>. Example: entries value="a" and value="b"
                        // give the list {a, b}.
                        if (value == null)
                        {
                            if (ch.Attributes["key"] == null||ch.Attributes["key"].Value==string.Empty)
                            {
                                value = new List<string>();
                            }
                            else
                            {
                                value = new Dictionary<string, string>();
                            }
                        }
                        if (ch.Attributes["key"] == null || ch.Attributes["key"].Value == string.Empty)
                        {
                            (value as List<string>).Add(ch.Attributes["value"].Value);
                        }
                        else
                        {
                            (value as Dictionary<string, string>).Add(ch.Attributes["key"].Value, ch.Attributes["value"].Value);
                        }
                    }
                    // With no entry children the value always ends up as an empty string, because
                    // the value attribute was missing or empty.
                    if (value == null)
                            value = p.Attributes["value"] != null ? p.Attributes["value"].Value : string.Empty;
                }
                else
                {
                    value = p.Attributes["value"].Value;
                }
                parameters.Add(name, value);
            }
            return parameters;
        }

    }
}
