/*
 * Panel that paints a shared background bitmap instead of its plain background and hands that
 * bitmap on to its children.
 */
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface;
using System.Windows.Forms;
using System.Drawing;

namespace LorleRen.MiriRex.StdLib.UI
{
	/**
		Kontrolka MvPanel. Obsluguje panel dla tla.
	*/
	
    internal class MvPanel : Panel, IControlWithBackImage
	{
        private Bitmap backImage = null;
        /// <summary>
        /// Also sets the image on each direct child implementing IControlWithBackImage, so nested
        /// MvPanels pass it down in turn.
        /// </summary>
        public Bitmap BackImage
        {
            get { return backImage; }
            set
            {
                backImage = value;
                foreach (Control c in Controls)
                {
                    if (c is IControlWithBackImage)
                        (c as IControlWithBackImage).BackImage = backImage;
                }
            }
        }
        /// <summary>
        /// With no image the normal background is painted; otherwise the global state draws the
        /// image over the client area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (BackImage == null)
                base.OnPaintBackground(e);
            else
                Program.globalState.PaintControlBackground(this, ClientRectangle, e.Graphics, BackImage);
        }
    }
    }
