/*
 * Lays a menu's items out on a grid of cells and moves keyboard focus across that grid. Each item
 * asks for a 1-based column and row; if its cell is taken or a coordinate is missing, it falls
 * back to a free cell in its row, then in its column, then the first free cell anywhere. The
 * constructor creates one item per descriptor and triggers the first layout through OnResize.
 * Every later width change rebuilds the grid, gives all items one equal column width and positions
 * them row by row. The grid also yields a row-major and a column-major order, which the arrow keys
 * use to move focus with wraparound.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LorleRen.MiriRex.Core.Config;
using System.Drawing;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.Core;

namespace LorleRen.MiriRex.StdLib.UI {
    class StdMenu : MvWindow {
        public MenuDescriptor menuDef;

        /// <summary>
        /// Items in row-major order (left to right, then down), used by Left/Right. This list and
        /// verticalItems are rebuilt only by PlaceMenuItems.
        /// </summary>
        List<StdMenuItem> horizontalItems;
        /// <summary>
        /// Items in column-major order (top to bottom, then right), used by Up/Down.
        /// </summary>
        List<StdMenuItem> verticalItems;
        List<StdMenuItem> items = new List<StdMenuItem>();
        Dictionary<MenuItemDescriptor, StdMenuItem> itemsByDescriptor = new Dictionary<MenuItemDescriptor,StdMenuItem>();
        /// <summary>
        /// Grid indexed as [column][row]; a null entry is a free cell.
        /// </summary>
        List<List<StdMenuItem>> locations;

        int numberOfCols;
        int numberOfRows;

        /// <summary>
        /// Blocks layout in OnResize until every item exists. A resize raised earlier would
        /// otherwise run PlaceMenuItems on a partial item list, or before menuDef is set.
        /// </summary>
        bool constructorReady = false;

        public StdMenu(MenuDescriptor menuDef)
            : base(menuDef.Context, menuDef.Environment) {
            AutoScroll = true;
            this.menuDef = menuDef;
            // The caption is looked up under the key "menu.<Name>.Caption", with the descriptor's
            // Caption as the fallback.
            Name = GS.Translator.Translate("menu." + menuDef.Name + ".Caption", menuDef.Caption, null).ToString();
            this.locations = new List<List<StdMenuItem>>();
            foreach (MenuItemDescriptor mi in this.menuDef.MenuItems) {
                StdMenuItem newItem = new StdMenuItem(mi, this.menuDef.Name);
                // Dictionary.Add throws if the same descriptor appears twice in MenuItems.
                this.itemsByDescriptor.Add(mi, newItem);
                this.items.Add(newItem);
                newItem.KeyDown += new KeyEventHandler(this.newItem_KeyDown);
                this.Controls.Add(newItem);
            }
            this.constructorReady = true;
            // Forces the first layout. prevWidth starts at 0, so this runs unless Width is also 0.
            OnResize(EventArgs.Empty);
        }

        private void PlaceMenuItems() {
            List<StdMenuItem> itemsLeft = new List<StdMenuItem>();
            foreach (MenuItemDescriptor md in this.menuDef.MenuItems) {
                // Converts the 1-based descriptor coordinates to 0-based. A descriptor value of 0
                // becomes -1, which the stages below treat as "not given".
                this.itemsByDescriptor[md].Xpos = md.X - 1;
                this.itemsByDescriptor[md].Ypos = md.Y - 1;
                itemsLeft.Add(this.itemsByDescriptor[md]);
            }
            // The starting column count depends on screen orientation: LandscapeWidth when the
            // screen is wider than tall, otherwise PortraitWidth.
            this.numberOfCols = Screen.PrimaryScreen.Bounds.Height < Screen.PrimaryScreen.Bounds.Width ? menuDef.LandscapeWidth : menuDef.PortraitWidth;

            // The grid has at least 3 rows. The loop then grows rows and columns so that every
            // requested coordinate fits.
            this.numberOfRows = 3;
            foreach (StdMenuItem mi in this.items) {
                this.numberOfCols = this.numberOfCols < mi.Xpos + 1 ? mi.Xpos + 1 : this.numberOfCols;
                this.numberOfRows = this.numberOfRows < mi.Ypos + 1 ? mi.Ypos + 1 : this.numberOfRows;
            }
            //for not enough rows
            if (this.items.Count / this.numberOfCols + 1 > this.numberOfRows) {
                this.numberOfRows = this.items.Count / this.numberOfCols + 1;
            }

            //--------------reset

            this.locations.Clear();

            for (int i = 0; i < this.numberOfCols; i++) {
                this.locations.Add(new List<StdMenuItem>());
                for (int j = 0; j < this.numberOfRows; j++) {
                    this.locations[i].Add(null);
                }
            }

            //--- stage 1: all
            foreach (StdMenuItem mi in itemsLeft) {
                // Stage 1 places items that gave both coordinates, first in descriptor order. An
                // item that loses a collision keeps its row but drops its column, so stage 2
                // retries it in that row.
                if (mi.Ypos != -1 && mi.Xpos != -1) {
                    int x = mi.Xpos;
                    int y = mi.Ypos;
                    if (this.locations[x][y] == null) {
                        this.locations[x][y] = mi;
                    } else {
                        mi.Xpos = -1;
                    }
                }
            }
            //--- stage 2: same row
            foreach (StdMenuItem mi in itemsLeft) {
                // Stage 2 scans the item's row from left to right. If the row is full, both
                // coordinates are cleared and stage 4 places the item.
                if (mi.Xpos == -1 && mi.Ypos != -1) {
                    //find place in row
                    int y = mi.Ypos;
                    for (int x = 0; x < numberOfCols; x++) {
                        if (this.locations[x][y] == null) {
                            this.locations[x][y] = mi;
                            mi.Xpos = x;
                            mi.Ypos = y;
                            break;
                        }
                    }
                    if (mi.Xpos == -1) {
                        mi.Ypos = -1;
                    }
                }
            }
            //--- stage 3: same column
            foreach (StdMenuItem mi in itemsLeft) {
                // Stage 3 handles items that gave only a column and scans that column from the
                // top. If the column is full, the item falls through to stage 4.
                if (mi.Xpos != -1 && mi.Ypos == -1) {
                    //find place in column
                    int x = mi.Xpos;
                    for (int y = 0; y < numberOfRows; y++) {
                        if (this.locations[x][y] == null) {
                            this.locations[x][y] = mi;
                            mi.Xpos = x;
                            mi.Ypos = y;
                            break;
                        }
                    }
                    if (mi.Ypos == -1) {
                        mi.Xpos = -1;
                    }
                }
            }
            //--- stage 4: no way out
            int z;
            // k and z keep their values across items, so each search resumes at the last cell
            // filled in row-major order. Cells before that point were already found occupied and
            // only ever fill up.
            int k = z = 0;
            foreach (StdMenuItem mi in itemsLeft) {
                if (mi.Xpos == -1 && mi.Ypos == -1) {
                    while (z < this.numberOfRows) {
                        while (k < this.numberOfCols) {
                            if (this.locations[k][z] == null) {
                                break;
                            }

                            k++;
                        }
                        if (k < this.numberOfCols && this.locations[k][z] == null) {
                            break;
                        }

                        k = 0;
                        z++;
                    }
                    // Reached only when the scan runs past the last row without finding a free
                    // cell.
                    if (z == this.numberOfRows) {
                        throw new Exception("Menu item placement exception!");
                    }
                    this.locations[k][z] = mi;
                    mi.Xpos = k;
                    mi.Ypos = z;
                }
            }
            //--- end
            this.horizontalItems = new List<StdMenuItem>();
            this.verticalItems = new List<StdMenuItem>();
            // TabIndex is c + r*numberOfCols, the row-major position, so Tab moves across a row
            // before going down. In 3 columns, the cell at column 1, row 2 gets 7.
            for (int c = 0; c < numberOfCols; c++) {
                for (int r = 0; r < numberOfRows; r++) {
                    if (locations[c][r] != null) {
                        this.verticalItems.Add(this.locations[c][r]);
                        locations[c][r].TabIndex = c + r * numberOfCols;
                    }
                }
            }
            for (int r = 0; r < numberOfRows; r++) {
                for (int c = 0; c < numberOfCols; c++) {
                    if (locations[c][r] != null)
                        this.horizontalItems.Add(this.locations[c][r]);
                }
            }
        }

        /// <summary>
        /// Width used by the last layout; OnResize skips work while the width is unchanged, so
        /// height-only resizes don't re-place items.
        /// </summary>
        int prevWidth = 0;
        protected override void OnResize(EventArgs e) {
            // choice portrait or landscape
            if (!this.constructorReady || this.prevWidth == this.Width)
                return;
           
            PlaceMenuItems();
            // Scrolls back to the origin first, so the Locations assigned below are measured from
            // the unscrolled client area.
            if (!this.AutoScrollPosition.IsEmpty) {
                this.AutoScrollPosition = new Point(0, 0);
            }

            int colWidth;
            if (Screen.PrimaryScreen.Bounds.Height < Screen.PrimaryScreen.Bounds.Width) {
                // Leaves a 2-pixel margin per gap (columns+1 gaps) and splits the rest evenly. For
                // example, a width of 800 with 4 columns gives (800-10)/4 = 197. Columns added
                // beyond LandscapeWidth or PortraitWidth lie past the client width and are reached
                // by scrolling.
                colWidth = (this.ClientSize.Width - 2 * (menuDef.LandscapeWidth + 1)) / menuDef.LandscapeWidth;
            } else {
                colWidth = (ClientSize.Width - (menuDef.PortraitWidth + 1) * 2) / menuDef.PortraitWidth;
            }

            int columnYLocation = 0;
            int rowXLocation = 0;
            foreach (StdMenuItem mi in this.items) {
                mi.Width = colWidth;
            }

            columnYLocation = 2;
            // The x position advances by colWidth even over empty cells, which keeps columns
            // aligned. Each row is as tall as its tallest item; an empty row takes the first
            // item's height. Rows are separated by 5 pixels.
            for (int r = 0; r < numberOfRows; r++) {
                rowXLocation = 2;
                int h = 0;
                for (int c = 0; c < numberOfCols; c++) {
                    if (locations[c][r] != null) {
                        locations[c][r].Location = new Point(rowXLocation, columnYLocation);
                        h = (h < locations[c][r].Height) ? locations[c][r].Height : h;
                    }
                    rowXLocation += colWidth;
                }
                if (h == 0 && this.items.Count > 0) {
                    h = this.items[0].Height;
                }
                columnYLocation += h + 5;
            }
            
            prevWidth = Width;
        }

        protected override void OnPaint(PaintEventArgs e) {
            // Clears to the menu's back color before the global background painter draws over the
            // clip rectangle, then lets child painting proceed.
            e.Graphics.Clear(menuDef.Backcolor);
            Core.Program.globalState.PaintBackground(menuDef.Background, this, e.ClipRectangle, e.Graphics, false);
            base.OnPaint(e);
        }

        /// <summary>
        /// Left and Right step through the row-major list, and Up and Down through the column-major
        /// list; each wraps at both ends. Any other key goes to this menu's own OnKeyDown.
        /// </summary>
        void newItem_KeyDown(object sender, KeyEventArgs e) {
            int horizontalIndex = this.horizontalItems.IndexOf(sender as StdMenuItem);
            int verticalIndex = this.verticalItems.IndexOf(sender as StdMenuItem);
            if (e.KeyCode == Keys.Right) {
                if (horizontalIndex == this.horizontalItems.Count - 1) {
                    this.horizontalItems[0].Focus();
                } else {
                    this.horizontalItems[++horizontalIndex].Focus();
                }
            } else if (e.KeyCode == Keys.Left) {
                if (horizontalIndex == 0) {
                    this.horizontalItems[this.horizontalItems.Count - 1].Focus();
                } else {
                    this.horizontalItems[--horizontalIndex].Focus();
                }
            } else if (e.KeyCode == Keys.Down) {
                if (verticalIndex == this.verticalItems.Count - 1) {
                    this.verticalItems[0].Focus();
                } else {
                    this.verticalItems[++verticalIndex].Focus();
                }
            } else if (e.KeyCode == Keys.Up) {
                if (verticalIndex == 0) {
                    this.verticalItems[this.verticalItems.Count - 1].Focus();
                } else {
                    this.verticalItems[--verticalIndex].Focus();
                }
            } else {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Every function is allowed while this menu is active.
        /// </summary>
        public override bool IsAllowRunFunction(Function functionName) {
            return true;
        }

    }
}
