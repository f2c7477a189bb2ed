/*
 * Describes a function as a name, two selection rules and a list of ActionDescriptor entries;
 * because it implements IEventHandler, it can be registered in EventList or attached to a
 * PopUpItem.
 */
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface
{
    public class Function : IEventHandler
    {
        private string name;
        private bool needSelection;
        /// <summary>
        /// Multi-selection is allowed by default, while NeedSelection starts false.
        /// </summary>
        private bool allowMultiSelect = true;
        private List<ActionDescriptor> actions;

        public Function()
        {
            actions = new List<ActionDescriptor>();
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool NeedSelection
        {
            get { return needSelection; }
            set { needSelection = value; }
        }

        public bool AllowMultiSelect
        {
            get { return allowMultiSelect; }
            set { allowMultiSelect = value; }
        }

        public List<ActionDescriptor> Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }
}
