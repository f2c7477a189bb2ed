using System.Drawing;
using System.Windows.Forms;

namespace LorleRen.MiriRex.StdLib
{
    /// <summary>
    /// Container of check boxes on a record editor page; it takes the page's background image.
    /// </summary>
    public class MvCheckBoxContainer : Control
    {
        private Bitmap backImage;
        /// <summary>
        /// Only stores the image; nothing in this class draws it.
        /// </summary>
        public Bitmap BackImage
        {
            get { return backImage; }
            set { backImage = value; }
        }
    }
}
