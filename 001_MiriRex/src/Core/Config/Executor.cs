/*
 * Resolves configured event and function names to handlers and runs them. Each lookup tries the
 * current window's context first, read again from the global window manager on every access, and
 * then the application definition. A function runs its action descriptors in order. Popup menu
 * items raise further events through HandleEvent when they are clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// Runs the functions and actions of the configuration. An event is looked up in the context
    /// of the current window, then in the application's (appdef); its handler is a function to run
    /// or a popup to show.
    /// </summary>
    class Executor : IExecutor
    {
        #region IExecutor Members

        public Context Context
        {
            get
            {
                // Null when there is no global state yet or its window manager is not the core
                // WindowManager, so the context lookups below must accept a null context.
                WindowManager windowManager = Program.globalState == null ? null : Program.globalState.WindowManager as WindowManager;
                return windowManager == null ? null : windowManager.Context;
            }
        }

        public void HandleEvent(string eventName)
        {
            // A handler in the window's context hides one of the same name in the appdef. A
            // handler that is neither a Function nor a PopUp, or no handler at all, is ignored
            // without a log entry.
            IEventHandler handler = GetEventHandler(Context, eventName) ?? GetEventHandler(Program.globalState.AppDef, eventName);
            if (handler is Function)
                RunFunction(handler as Function);
            else if (handler is PopUp)
                ShowPopUp(handler as PopUp);
        }

        public IAction GetAction(string actionName)
        {
            IAction action = null;
            // TryGetValue leaves action null for an unregistered name, so callers get null instead
            // of an exception.
            Program.globalState.Actions.TryGetValue(actionName, out action);
            return action;
        }

        public Function GetFunction(string functionName)
        {
            return GetFunction(Context, functionName) ?? GetFunction(Program.globalState.AppDef, functionName);
        }

        public void RunAction(string actionName, Dictionary<string, object> parameters)
        {
            IAction action = GetAction(actionName);
            // Unlike RunFunction(string), a missing action is an error that propagates. Inside
            // RunFunction(Function) it is caught and logged, which stops the remaining actions.
            if (action == null)
                throw new ConfigException(Translator.ToLanguage("Core.Executor.ActionNotFound", "Action '{0}' not found", actionName).ToString());
            action.Run(parameters);
        }

        public void RunAction(ActionDescriptor actionDescriptor)
        {
            // A descriptor already bound to an action instance runs it directly; otherwise the
            // action is looked up by name when it runs.
            if (actionDescriptor.Action != null)
                actionDescriptor.Action.Run(actionDescriptor.Parameters);
            else
                RunAction(actionDescriptor.Name, actionDescriptor.Parameters);
        }

        public void RunFunction(string functionName)
        {
            Function function = GetFunction(functionName);
            if (function == null)
                Program.Log.Add(string.Format("Function {0} not found", functionName), LogLevel.Error);
            else
                RunFunction(function);
        }

        public void RunFunction(Function function)
        {
            MvWindow window = Program.globalState.WindowManager.ActualWindow;
            // The active window may refuse the function; with no active window every non-null
            // function runs.
            if (function == null || (window != null && !window.IsAllowRunFunction(function)))
                return;
            try
            {
                // Actions run in order, and the first one to throw ends the function: later
                // actions are skipped and the exception is logged twice, once as a line with the
                // function name and once in full.
                foreach (ActionDescriptor action in function.Actions)
                    RunAction(action);
            }
            catch (Exception e)
            {
                Program.Log.Add(string.Format("Function {0} stopped: {1}", function.Name, e.Message), LogLevel.Error);
                Program.Log.Add(e, LogLevel.Error);
            }
        }

        #endregion

        private static IEventHandler GetEventHandler(Context context, string eventName)
        {
            if (context == null || context.EventList == null)
                return null;
            return context.EventList.GetEventHandler(eventName);
        }

        // local functions first, then global ones
        private static Function GetFunction(Context context, string functionName)
        {
            if (context == null)
                return null;
            // Within one context the local list wins over the global one. A name in neither yields
            // null, so the public GetFunction falls back to the appdef.
            if (context.LocalFunctionList != null && context.LocalFunctionList.IsFunction(functionName))
                return context.LocalFunctionList.GetFunction(functionName);
            if (context.GlobalFunctionList != null && context.GlobalFunctionList.IsFunction(functionName))
                return context.GlobalFunctionList.GetFunction(functionName);
            return null;
        }

        private void ShowPopUp(PopUp popUp)
        {
            Control window = Program.globalState.WindowManager.ActualWindow;
            ContextMenu menu = new ContextMenu();
            AddPopUpItems(menu.MenuItems, popUp);
            // The menu opens at the current mouse position, converted to the window's client
            // coordinates.
            menu.Show(window, window.PointToClient(Control.MousePosition));
        }

        private void AddPopUpItems(Menu.MenuItemCollection items, PopUp popUp)
        {
            foreach (PopUpItem item in popUp.Items)
            {
                // The caption is looked up under the key name + ".caption". With no parameters,
                // the Translator returns the configured caption unchanged.
                MenuItem menuItem = new MenuItem(Program.translator.Translate(item.Name + ".caption", item.Caption, null));
                // The click handler captures this per-item copy, so each menu item raises the
                // event of its own item.
                PopUpItem clicked = item;
                // An item with a nested popup becomes a submenu with no click handler. A leaf
                // raises "<name>.popupitem_click", which is resolved like any other event.
                if (item.PopUp != null)
                    AddPopUpItems(menuItem.MenuItems, item.PopUp);
                else
                    menuItem.Click += delegate { HandleEvent(clicked.Name + ".popupitem_click"); };
                items.Add(menuItem);
            }
        }
    }
}
