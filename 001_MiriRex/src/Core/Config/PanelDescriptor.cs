using System.Drawing;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// A panel of paneldef.xml: a grid over a table, with its colours and background.
    /// </summary>
    class PanelDescriptor : MvWindowDescriptor
    {
        internal string Name { get; set; }
        internal string Caption { get; set; }
        internal string DatabaseName { get; set; }
        internal string BackgroundImage { get; set; }
        internal TableDescriptor Table { get; set; }
        internal Color ForeColor { get; set; }
        internal Color BackColor { get; set; }
        internal GridDescriptor GridDescriptor { get; set; }
    }
}
