/*
 * Bundles the Graphics, Font and Color that are handed to IDataHandler.Paint.
 */
using System.Drawing;

namespace LorleRen.MiriRex.MvInterface
{
    public class DrawParams
    {
        private Graphics graphics;
        private Font font;
        private Color color;

        public Graphics Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }

        public Font Font
        {
            get { return font; }
            private set { font = value; }
        }

        public Color Color
        {
            get { return color; }
            private set { color = value; }
        }

        /// <summary>
        /// Because this constructor is private, outside code must use the three-argument one; Font
        /// and Color also have private setters, so only Graphics can change after construction.
        /// </summary>
        private DrawParams()
        {
        }

        public DrawParams(Graphics gr, Font ft, Color clr)
        {
            this.Graphics = gr;
            this.Font = ft;
            this.Color = clr;
        }
    }
}
