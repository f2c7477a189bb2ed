/*
 * Contract for fetching an Image or an Icon by name.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorleRen.MiriRex.MvInterface
{
    public interface IImageManager
    {
        Image GetImage(string name);

        Icon GetIcon(string name);
    }
}
