/*
 * System menu holding a caption and a list of SysMenuItem entries; the list starts empty, and the
 * Items setter replaces it.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace LorleRen.MiriRex.MvInterface
{
    public class SysMenu
    {
        private List<SysMenuItem> items;
        private string caption;

        public SysMenu()
        {
            items = new List<SysMenuItem>();
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public List<SysMenuItem> Items
        {
            get { return items; }
            set { items = value; }        
        }
    }
}
