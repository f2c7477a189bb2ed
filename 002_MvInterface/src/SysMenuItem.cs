/*
 * System menu entry with a name, a caption and the Function it is tied to. Unlike PopUpItem, the
 * handler is typed as Function, so a nested PopUp cannot be stored here.
 */
namespace LorleRen.MiriRex.MvInterface
{
    public class SysMenuItem
    {
        private string name;
        private string caption;
        private Function function;

        public SysMenuItem()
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

        public Function Function
        {
            get { return function; }
            set { function = value; }
        }
    }
}
