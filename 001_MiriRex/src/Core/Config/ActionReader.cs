/*
 * Builds one action descriptor for each non-comment child element of the given XML node, in
 * document order. Each descriptor is paired with a registered action found by its "type" attribute
 * and gets the parameters read by GenericReaders.ReadParameters.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using mvInterface = LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// Der Action Reader hält eine Liste von abrufbaren Aktionen
    /// </summary>
    class ActionReader
    {
        #region Public Methods

        internal static List<mvInterface.ActionDescriptor> GetActionDesciptor(XmlNode element, Dictionary<string, mvInterface.IAction> actions)
        {
            List<mvInterface.ActionDescriptor> list = new List<mvInterface.ActionDescriptor>();
            foreach (XmlNode node in element.ChildNodes)
                if (node.NodeType != XmlNodeType.Comment)
                {
                    mvInterface.ActionDescriptor actDesc = new mvInterface.ActionDescriptor();
                    actDesc.Name = node.Attributes["type"].Value;
                    // A type with no registered action still yields a descriptor, with Action left
                    // unset.
                    if (actions.ContainsKey(actDesc.Name))
                        actDesc.Action = actions[actDesc.Name];
                    actDesc.Parameters = GenericReaders.ReadParameters(node);
                    list.Add(actDesc);
                }
            return list;
        }

        #endregion
    }
}
