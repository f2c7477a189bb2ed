/*
 * Popup menu made of PopUpItem entries, with a cached lookup from name to position; because it
 * implements IEventHandler, a PopUp can be attached to a PopUpItem as a nested menu.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace LorleRen.MiriRex.MvInterface
{
    public class PopUp : IEventHandler
    {
        private List<PopUpItem> items;
        private Dictionary<string, int> index = new Dictionary<string, int>();

        internal PopUp()
        {
            items = new List<PopUpItem>();
        }

        public PopUp(List<PopUpItem> items)
        {
            this.items = items;
        }

        public List<PopUpItem> Items
        {
            get { return items; }
        }

        /// <summary>
        /// When the name is not cached yet, the index is rebuilt from every item with a non-null
        /// Name, and a later duplicate overwrites an earlier position. If the name is still absent,
        /// the final lookup throws KeyNotFoundException.
        /// </summary>
        public PopUpItem GetItem(string name)
        {
            if (!index.ContainsKey(name))
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Name != null)
                        index[items[i].Name] = i;
                }
            }
            return items[index[name]];
        }
    }
}
