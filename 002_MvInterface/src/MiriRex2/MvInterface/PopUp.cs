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

        public PopUpItem GetItem(string name)
        {
            return items[index[name]];
        }
    }
}
