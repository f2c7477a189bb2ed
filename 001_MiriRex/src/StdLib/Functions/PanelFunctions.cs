/*
 * Actions started by name. ShowPanel opens a new panel window, and each PanelAction subclass
 * forwards to the panel in the active window: insert form, delete, filter, sort or refresh.
 */
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.UI;

namespace LorleRen.MiriRex.StdLib.Functions
{
    /// <summary>
    /// Shows the panel named in paneldef.xml (panel_name); link is the where condition of its grid.
    /// </summary>
    class ShowPanel : IAction
    {
        public void Run(Dictionary<string, object> parameters)
        {
            // Without "link" the panel's grid gets an empty where condition.
            string link = parameters.ContainsKey("link") ? parameters["link"].ToString() : "";
            // panel_name is required, and it is lower-cased before the lookup in Panels.
            GS.WindowManager.ShowWindow(new StdPanel(Core.Program.globalState.Panels[parameters["panel_name"].ToString().ToLower()], link));
        }
    }

    /// <summary>
    /// Base of the actions that work on the grid of the current panel.
    /// </summary>
    abstract class PanelAction : IAction
    {
        /// <summary>
        /// Does nothing when the active window isn't a StdPanel, so the subclasses always get a
        /// panel.
        /// </summary>
        public void Run(Dictionary<string, object> parameters)
        {
            if (GS.WindowManager.ActualWindow is StdPanel)
                Run(GS.WindowManager.ActualWindow as StdPanel);
        }

        protected abstract void Run(StdPanel panel);
    }

    class ShowInsertForm : PanelAction
    {
        protected override void Run(StdPanel panel)
        {
            panel.ShowInsertForm();
        }
    }

    class DeleteRecords : PanelAction
    {
        protected override void Run(StdPanel panel)
        {
            // Deletes the rows selected in the panel's grid.
            panel.mvDataGrid.DeleteSelectedRows();
        }
    }

    class ShowFilter : PanelAction
    {
        protected override void Run(StdPanel panel)
        {
            // Opens the filter dialog of the panel's grid.
            panel.mvDataGrid.ShowFilterWindow();
        }
    }

    class SortGrid : PanelAction
    {
        protected override void Run(StdPanel panel)
        {
            panel.mvDataGrid.Sort();
        }
    }

    class RefreshGrid : PanelAction
    {
        protected override void Run(StdPanel panel)
        {
            panel.mvDataGrid.RefreshGrid();
        }
    }
}
