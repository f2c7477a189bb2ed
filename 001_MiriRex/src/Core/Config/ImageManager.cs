/*
 * Supplies images and icons by name to interface callers by passing each request straight to
 * Program's lookups.
 */
using System.Drawing;

namespace LorleRen.MiriRex.Core.Config
{
    public class ImageManager : LorleRen.MiriRex.MvInterface.IImageManager
    {
        public Image GetImage(string name)
        {
            return Program.GetPicture(name);
        }

        public Icon GetIcon(string name)
        {
            return Program.GetIcon(name);
        }
    }
}
