/*
 * Entry in a PopUp with a name, a caption, a handler and a PopUp reference. Function is typed as
 * IEventHandler, so it can hold either a Function or a PopUp, because both implement that
 * interface.
 */
using System.Windows.Forms;

namespace LorleRen.MiriRex.MvInterface
{
    public class PopUpItem
    {
        private string name;
        private string caption;
        private IEventHandler function;
        private PopUp popUp;

        public PopUpItem()
        {

        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public IEventHandler Function
        {
            get { return function; }
            set { function = value; }
        }

        public PopUp PopUp
        {
            get { return popUp; }
            set { popUp = value; }
        }

    }
}
