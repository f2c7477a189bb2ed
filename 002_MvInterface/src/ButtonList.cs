/*
 * Wraps a list of Button objects; the list starts empty, and the setter replaces it with whatever
 * list is given.
 */
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface
{
    public class ButtonList
    {
        private List<Button> items;

        public ButtonList()
        {
            items = new List<Button>();
        }

        public List<Button> Items
        {
            get { return items; }
            set { items = value; }
        }
    }
}
