using System;
using System.Collections.Generic;
using System.Drawing;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    /// <summary>
    /// Shared fonts and brushes of the cells, so that painting a grid doesn't create them cell by cell.
    /// </summary>
    public static class CellPaintContext
    {
        /// <summary>
        /// Entries are never removed or disposed, so each distinct font string keeps one Font for
        /// the rest of the process.
        /// </summary>
        private static Dictionary<string, Font> fonts = new Dictionary<string, Font>();
        private static Dictionary<Color, SolidBrush> brushes = new Dictionary<Color, SolidBrush>();

        // GetFont
        // fontName is "Family-Size-Style", as TextCell.FontName writes it
        public static Font GetFont(string fontName)
        {
            Font font;
            if (!fonts.TryGetValue(fontName, out font))
            {
                // For example, "Arial-10-Bold" gives family "Arial", size 10 and style Bold.
                string[] parts = fontName.Split('-');
                font = new Font(parts[0], Convert.ToSingle(parts[1]),
                    (FontStyle)System.Enum.Parse(typeof(FontStyle), parts[2]));
                fonts.Add(fontName, font);
            }
            return font;
        }

        // GetBrush
        public static SolidBrush GetBrush(Color color)
        {
            SolidBrush brush;
            if (!brushes.TryGetValue(color, out brush))
            {
                // Every cell of this color gets the same brush, so callers must not dispose it or
                // change its Color.
                brush = new SolidBrush(color);
                brushes.Add(color, brush);
            }
            return brush;
        }
    }
}
