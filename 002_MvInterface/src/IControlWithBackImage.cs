/*
 * Contract for a control whose background Bitmap can be read and replaced.
 */
using System.Drawing;

namespace LorleRen.MiriRex.MvInterface
{
    public interface IControlWithBackImage
    {
        Bitmap BackImage
        {
            get;
            set;
        }
    }
}
