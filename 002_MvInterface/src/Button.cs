/*
 * Plain data holder for a button: its name, its caption, an image stored as a string rather than a
 * loaded picture, and the Function it is tied to. No value is checked, and all four start null.
 */
namespace LorleRen.MiriRex.MvInterface
{
    public class Button
    {
        private string name;
        private string caption;
        private string image;
        private Function function;

        public Button()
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

        public string Image
        {
            get { return image; }
            set { image = value; }
        }

        public Function Function
        {
            get { return function; }
            set { function = value; }
        }
    }
}
