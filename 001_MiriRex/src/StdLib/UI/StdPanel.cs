/*
 * A window that shows a caption label above an MvDataGrid built from a PanelDescriptor. The
 * constructor stores the panel's row filter in the global state, copies colors and the optional
 * background image to the grid, caption and window, and adds both controls. OnResize sizes the
 * caption to fit its text and gives the grid the space below it. Record editing calls go straight
 * to the grid, and every function is allowed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.UI;
using LorleRen.MiriRex.StdLib.EventTypes;
using LorleRen.MiriRex.StdLib.CellTypes;

namespace LorleRen.MiriRex.StdLib.UI {
    internal class StdPanel : MvWindow, IControlWithBackImage
    {

        private Bitmap backImage;

        public Bitmap BackImage
        {
            get
            {
                return backImage;
            }
            set
            {
                backImage = value;
            }
        }

        public PanelDescriptor panelDef;

        private MvLabel caption = new MvLabel();

        private StdPanel()
        {
        }

        private static Font captionFont;
         
        public MvDataGrid mvDataGrid;

        /// <summary>
        /// Shared by all panels and used only to measure caption text during layout.
        /// </summary>
        private static Graphics graphics = ( new UserControl() ).CreateGraphics();
        
        /// <summary>
        /// The filter is stored under the table name plus .where. An empty link stores an empty
        /// string, while a link id=5 stores " where id=5" with its leading space.
        /// </summary>
        public StdPanel( PanelDescriptor panelDef, string link ) : base( panelDef.Context, panelDef.Environment )
        {
            // Link rkezik
            Program.globalState[ panelDef.Table.Name + ".where" ] = link == "" ? "" : " where " + link;

            mvDataGrid = new MvDataGrid( panelDef.Table, panelDef.GridDescriptor );
            mvDataGrid.ForeColor = panelDef.ForeColor;
            if ( !string.IsNullOrEmpty( panelDef.BackgroundImage ) )
                mvDataGrid.BackImage = Program.globalState.GetPicture( panelDef.BackgroundImage );
            mvDataGrid.BackColor = mvDataGrid.BackgroundColor = panelDef.BackColor;
            // The panel and caption reuse the grid's image, so all three stay null when no
            // background image is named.
            this.BackImage = mvDataGrid.BackImage;
            this.panelDef = panelDef;
            // The caption text serves as the name of both the panel and its grid.
            mvDataGrid.Name = this.Name = this.panelDef.Caption;
            caption.Text = "";
            caption.Text = this.panelDef.Caption;
            caption.BackColor = this.panelDef.BackColor;
            caption.ForeColor = this.panelDef.ForeColor;
            this.BackColor = panelDef.BackColor;
            caption.BackImage = mvDataGrid.BackImage;
            Controls.Add( caption );
            MouseEvents.AssignTo( this );
            Controls.Add( mvDataGrid );
            mvDataGrid.Focus();
        }
        // OnResize
        protected override void OnResize(EventArgs e)
        {
            // Layout waits until the grid exists; before that, the resize is not passed on to the
            // base class.
            if ( mvDataGrid != null )
            {
                int captionHeight = 0;
                if ( caption.Text != "" && caption.Text != null )
                {
                    caption.Top = 0;
                    caption.Left = 0;
                    caption.Width = this.ClientSize.Width;
                    caption.TextAlign = StringAlignment.Center;                        

                    try
                    {
                        // The caption font size comes from the appearance.font.size global. A
                        // missing or empty value, or one that fails to convert, falls back to 10
                        // points.
                        if ( Program.globalState[ "appearance.font.size" ] != null
                                && Program.globalState[ "appearance.font.size" ].ToString().Length > 0 )
                        {
                            captionFont = new Font( System.Drawing.FontFamily.GenericSansSerif, Convert.ToInt32(
                                Program.globalState[ "appearance.font.size" ] ), System.Drawing.FontStyle.Regular );
                        }
                        else
                        {
                            captionFont = new Font( System.Drawing.FontFamily.GenericSansSerif, 10,
                                                    System.Drawing.FontStyle.Regular );
                        }
                    }
                    catch ( Exception )
                    {
                        captionFont = new Font( System.Drawing.FontFamily.GenericSansSerif, 10,
                                                System.Drawing.FontStyle.Regular );
                    }
                    // Height grows with how many caption widths the text spans: text measuring 600
                    // pixels in a 300-pixel caption gives 30 * 2 + 30 = 90. A zero-width caption
                    // keeps its previous height.
                    if ( caption.Width > 0 )
                        caption.Height = Convert.ToInt32(30 * graphics.MeasureString( panelDef.Caption, captionFont ).Width / caption.Width + 30);
                    captionHeight = caption.Bottom;
                }
                mvDataGrid.Location = new Point(0, captionHeight);
                // The grid starts at the caption's bottom edge, or at 0 without a caption. Its
                // height is the window's full Height minus that offset.
                mvDataGrid.Size = new Size(ClientSize.Width, Height - captionHeight);
                mvDataGrid.BringToFront();
                base.OnResize(e);
            }
        }

        // ShowRecordEditor
        public void ShowRecordEditor()
        {
            mvDataGrid.ShowRecordEditor();
        }

        // ShowInsertForm
        public void ShowInsertForm()
        {
            mvDataGrid.ShowInsertEditor();
        }

        // IsAllowRunFunction
        public override bool IsAllowRunFunction(Function functionName)
        {
            return true; // Teljes joga van
        }

    }

}
