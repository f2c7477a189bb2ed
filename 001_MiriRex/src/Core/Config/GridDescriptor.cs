/*
 * Holds a grid's display settings: a background string plus a back colour and a fore colour. Each
 * is a plain get/set property over its own field, with no checks.
 */
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.MvInterface;
using System.Drawing;

namespace LorleRen.MiriRex.Core.Config
{
  /// <summary>
  /// Describes a Grid.
  /// </summary>
  class GridDescriptor
  {
    string background;
    Color backColor;
    Color foreColor;

    public string Background
    {
      get { return background; }
      set { background = value; }
    }

    public Color BackColor
    {
      get { return backColor; }
      set { backColor = value; }
    }

    public Color ForeColor
    {
      get { return foreColor; }
      set { foreColor = value; }
    }
  }
}
