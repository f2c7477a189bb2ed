/*
 * Shows application windows modally, one on top of another. ShowWindow wraps each MvWindow in an
 * MvForms form, which adds a Back or Exit menu item, a system menu whose items run Functions
 * through the executor, and a bottom bar of status buttons. The forms are kept on a static stack:
 * each new form is owned by the one below it, blocks in ShowDialog until closed, and then the one
 * below is activated again. The Load, Closing and Closed events of each shown form raise
 * std.on_window_* events through the executor and keep LoginSettings.TopForm pointing at the
 * foremost form.
 */
using System;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.UI;
using System.Windows.Forms;
using System.Collections.Generic;

namespace LorleRen.MiriRex.Core.Config
{
    public class WindowManager : IWindowManager
    {
        internal class MvForms : Form
        {
            private MvWindow currentWindow;

            /// <summary>
            /// Static, so only the very first form built while a global instance exists gets Exit;
            /// every later form, in any manager, gets Back.
            /// </summary>
            static bool firstWindow = true;

            internal MvForms()
            {
            }

            internal MvForms(MvWindow control)
            {
                 Resize += new EventHandler(MvForms_Resize);
                Controls.Add(control);
                MinimizeBox = false;
                MaximizeBox = false;
                ControlBox = false;
                currentWindow = control;

                this.Closed += new EventHandler(MvForms_Closed);
                // Without a global instance the form gets no menu and no status bar, and
                // firstWindow stays set.
                if (GS.Instance == null) return;
                // dont show the menu in the startForm
                MainMenu menu = new MainMenu();
                MenuItem backMenu = new MenuItem();
                backMenu.Click += new EventHandler(backMenuItem_Click);
                if (firstWindow)
                {
                    backMenu.Text = GS.Translator.Translate("Core.MenuItem.Exit", "Exit", null);
                    firstWindow = false;
                }
                else
                {
                    backMenu.Text = GS.Translator.Translate("Core.MenuItem.Back", "Back", null);
                }
                menu.MenuItems.Add(backMenu);

                // Each system menu item is mapped to its Function in functionOfControls, and its
                // enabled state is decided each time the menu pops up.
                if (control.Environment != null && control.Environment.SysMenu != null && control.Environment.SysMenu.Items.Count > 0)
                {
                    MenuItem sysmenu = new MenuItem();
                    sysmenu.Text = GS.Translator.Translate(control.Environment.SysMenu.Caption,control.Environment.SysMenu.Caption,null);
                    menu.MenuItems.Add(sysmenu);
                    foreach (SysMenuItem m in control.Environment.SysMenu.Items)
                    {
                        MenuItem mi = new MenuItem();
                        mi.Text = GS.Translator.Translate(m.Name + ".caption", m.Caption, null);
                        functionOfControls.Add(mi, m.Function);
                        mi.Click += new EventHandler(anyControl_Click);
                        sysmenu.MenuItems.Add(mi);
                    }
                    sysmenu.Popup += new EventHandler(sysmenu_Popup);
                }

                Menu = menu;

                // The window was added to Controls before the status bar, so the bar docks to the
                // bottom first and the window's Fill takes the space that remains.
                if (control.Environment != null)
                {
                    statusButtons = new StatusButtonContainer();
                    statusButtons.Dock = DockStyle.Bottom;
                    if (control.Environment.ButtonList != null)
                        foreach (MvInterface.Button b in control.Environment.ButtonList.Items)
                        {
                            StatusButtonContainer.StatusButton mstatus = new StatusButtonContainer.StatusButton();
                            mstatus.Image = Program.globalState.ImageManager.GetImage(b.Image);
                            functionOfControls.Add(mstatus, b.Function);
                            mstatus.Click += new EventHandler(anyControl_Click);
                            statusButtons.AddButton(mstatus);
                        }
                    statusButtons.BackColor = control.BackColor;

                    if (control is StdPanel)
                    { 
                        statusButtons.BackImage = (control as StdPanel).BackImage;
                    }
                    Controls.Add(statusButtons);
                }
                control.Dock = DockStyle.Fill;
            }

            void MvForms_Resize(object sender, EventArgs e)
            {
                Invalidate();
                Refresh();
                Application.DoEvents();
            }
            StatusButtonContainer statusButtons;

            public void SetStatusText(string text)
            {
                // Goes through the window's parent form, which is this form once the window has
                // been added to it.
                if ((currentWindow.Parent is MvForms))
                {
                    (currentWindow.Parent as MvForms).statusButtons.SetStatusText(text);
                }
            }

            /// <summary>
            /// Maps each menu item and status button to the Function it runs; anyControl_Click
            /// looks the sender up here.
            /// </summary>
            private Dictionary<object, Function> functionOfControls = new Dictionary<object, Function>();

            void sysmenu_Popup(object sender, EventArgs e)
            {
                MenuItem mc = sender as MenuItem;
                foreach (MenuItem mi in mc.MenuItems)
                {
                    // Stops at the first item without a Function instead of skipping it. An item
                    // that needs a selection is enabled only with at least one selected row, and
                    // one without multi-select only with fewer than two: with 3 rows selected,
                    // such an item is disabled.
                    if (!functionOfControls.ContainsKey(mi) || functionOfControls[mi] == null)
                        return; // backmenuItem
                    mi.Enabled = true;
                    if (functionOfControls[mi].NeedSelection)
                    {
                        mi.Enabled = mi.Enabled && Program.globalState.SelectedRowCount > 0;
                    }
                    if (mi.Enabled && !functionOfControls[mi].AllowMultiSelect)
                    {
                        mi.Enabled = mi.Enabled && Program.globalState.SelectedRowCount < 2;
                    }
                }
            }

            void MvForms_Closed(object sender, EventArgs e)
            {
            }

            void anyControl_Click(object sender, EventArgs e)
            {
                GS.Executor.RunFunction(functionOfControls[sender]);
            }

            void backMenuItem_Click(object sender, EventArgs e)
            {
                Close();
            }

            internal DialogResult MessageBox(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            {
                return System.Windows.Forms.MessageBox.Show(message, caption, buttons, icon, defaultButton);
            }

            public Context Context
            {
                get { return currentWindow.Context; }
            }

            public MvWindow Window
            {
                get { return currentWindow; }
            }
			
			public override string Text 
            {
				get
				{
					return base.Text;
				}
				set 
                {
                    // Setting the title also writes it to the owner form, so the form below shows
                    // the top form's title; ShowWindow restores the owner's title from its Name
                    // afterwards.
                    if (base.Owner != null)
                        base.Owner.Text = value;
					base.Text = value;
                    base.Invalidate();
				}
			}
        }

        /// <summary>
        /// Builds the start form around a StartWindow with a new Environment; the form is not
        /// pushed on the stack or shown here.
        /// </summary>
        internal WindowManager(Context startContext)
        {
            MvWindow startWindow = new StartWindow(startContext, new MvInterface.Environment());
            currentWindow = new MvForms(startWindow);
        }

        public void SetStatusText(string text)
        {
            currentWindow.SetStatusText(text);
        }

        public Context Context
        {
            get { return currentWindow.Context; }
        }

        public MvWindow ActualWindow
        {
            get { return currentWindow.Window; }
        }


        private MvForms currentWindow;
        /// <summary>
        /// Shared by all WindowManager instances; the top entry is the form currently inside
        /// ShowDialog.
        /// </summary>
        static Stack<MvForms> windowStack = new Stack<MvForms>();

        /// <summary>
        /// Blocks until the new form closes. The first form shown has no owner, and later ones are
        /// owned by the form on top of the stack; Name keeps the window's name so the title can be
        /// restored later.
        /// </summary>
        public void ShowWindow(MvWindow window)
        {
            if (window == null)
                return;
            MvForms newWindow = new MvForms(window);
            if (windowStack.Count == 0)
                newWindow.Owner = null;
            else
                newWindow.Owner = windowStack.Peek();
            windowStack.Push(newWindow);
            currentWindow = newWindow;
            currentWindow.Name = currentWindow.Text=window.Name;
            currentWindow.Load += new EventHandler(currentWindow_Load);
            currentWindow.Closing += new System.ComponentModel.CancelEventHandler(currentWindow_Closing);
            currentWindow.Closed += new EventHandler(currentWindow_Closed);
            try
            {
                // Exceptions from the modal loop are logged rather than rethrown, so the stack is
                // popped either way.
                currentWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                GS.Logger.Add(ex, LogLevel.Error);
            }
            
            // After the pop, the form below becomes current again and gets its own title back,
            // undoing what the child's Text setter wrote into it.
            windowStack.Pop();
            if (windowStack.Count > 0)
            {
                currentWindow = windowStack.Peek();
                currentWindow.Text = currentWindow.Name;
                currentWindow.Activate();
                currentWindow.Refresh();
            }
        }

        /// <summary>
        /// Works like ShowWindow without the stack: the new form is owned by currentWindow, the
        /// previous title is saved and restored, and the three handlers are removed again once the
        /// dialog returns.
        /// </summary>
        public void ShowWindowOriginal(MvWindow window)
        {
            if (window == null)
                return;
            MvForms newWindow = new MvForms(window);
            string txt = currentWindow.Text;
            newWindow.Owner = currentWindow;

            MvForms previousWindow = currentWindow;
            currentWindow = newWindow;
            currentWindow.Text = window.Name;
            currentWindow.Load += new EventHandler(currentWindow_Load);
            currentWindow.Closing += new System.ComponentModel.CancelEventHandler(currentWindow_Closing);
            currentWindow.Closed += new EventHandler(currentWindow_Closed);
            try
            {
                currentWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                GS.Logger.Add(ex, LogLevel.Error);
            }
            currentWindow.Load -= new EventHandler(currentWindow_Load);
            currentWindow.Closing -= new System.ComponentModel.CancelEventHandler(currentWindow_Closing);
            currentWindow.Closed -= new EventHandler(currentWindow_Closed);
            currentWindow = previousWindow;
            currentWindow.Text = txt;
            currentWindow.Activate();
            currentWindow.Refresh();
        }

        void currentWindow_Closed(object sender, EventArgs e)
        {
            GS.Executor.HandleEvent("std.on_window_closed");
        }

        /// <summary>
        /// currentWindow is still the closing form here, because it is only replaced after
        /// ShowDialog returns, so TopForm moves to that form's owner.
        /// </summary>
        void currentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GS.Executor.HandleEvent("std.on_window_close");
            LoginSettings.TopForm = currentWindow.Owner;
        }

        void currentWindow_Load(object sender, EventArgs e)
        {
            // The form becomes TopForm before the load event runs, so handlers of
            // std.on_window_load already see it as the top form.
            LoginSettings.TopForm = currentWindow;
            GS.Executor.HandleEvent("std.on_window_load");
        }

        public void CloseWindow()
        {
            currentWindow.Close();
        }

        /// <summary>
        /// Disables the current form, its window and its owner while the message box is open and
        /// enables all three again afterwards; the Cancel default is always overwritten by the
        /// box's result.
        /// </summary>
        internal DialogResult MessageBox(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult ret = DialogResult.Cancel;
            if (currentWindow != null)
                currentWindow.Enabled = false;
            if (ActualWindow != null)
                ActualWindow.Enabled = false;
            if (currentWindow.Owner != null)
                currentWindow.Owner.Enabled = false;
            ret = currentWindow.MessageBox(message, caption, buttons, icon, defaultButton);
            if (currentWindow != null)
                currentWindow.Enabled = true;
            if (ActualWindow != null)
                ActualWindow.Enabled = true;
            if (currentWindow.Owner != null)
                currentWindow.Owner.Enabled = true;
            return ret;
        }
    }
 }
