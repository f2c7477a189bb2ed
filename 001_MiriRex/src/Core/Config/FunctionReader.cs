/*
 * Builds a FunctionList from the children of a functions element. Each named child becomes one
 * Function, whose actions ActionReader reads against the given action table.
 */
using System.Collections.Generic;
using System.Xml;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// Reads a functions element: each function is a named list of actions.
    /// </summary>
    class FunctionReader
    {
        internal static FunctionList GetFunctionList(XmlElement element, Dictionary<string, IAction> actions)
        {
            FunctionList list = new FunctionList();
            // A missing element gives an empty list rather than null, so callers can query the
            // result without a null check.
            if (element == null)
                return list;
            foreach (XmlNode node in element.ChildNodes)
                if (node.NodeType != XmlNodeType.Comment && node.Attributes["name"] != null)
                {
                    Function function = new Function();
                    function.Name = node.Attributes["name"].Value;
                    function.Actions = ActionReader.GetActionDesciptor(node, actions);
                    list.AddFunction(function);
                }
            return list;
        }
    }
}
