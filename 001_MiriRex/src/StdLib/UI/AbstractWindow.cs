/*
 * Base user control for hosted windows, declaring abstract show and close hooks and three events
 * whose add and remove accessors store handlers in private delegates. Subclasses fire these events
 * through the protected Raise methods and set the Closeable and ClosePrevious flags and the
 * right-menu list themselves.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace LorleRen.MiriRex.StdLib.UI
{
    internal abstract class AbstractWindow : UserControl
    {
        /// <summary>
        /// Window has priority to close previous form.
        /// </summary>
        internal bool closePrevious = false;
        public bool Closeable
        {
            get { return closeable; }
            set { closeable = value; }
        }

        public bool ClosePrevious
        {
            get { return closePrevious; }
        }


        public abstract bool OnClose();
        public abstract void OnClosed();

        public abstract void OnShow();

        /// <summary>
        /// Raised by child when it is closed.
        /// </summary>
        public event EventHandler OnWindowClose
        {
            add { onClose += value; }
            remove { onClose -= value; }
        }

        /// <summary>
        /// Raised by child when it is closed.
        /// </summary>
        public event EventHandler OnWindowClosed
        {
            add { onClosed += value; }
            remove { onClosed -= value; }
        }

        public event EventHandler OnWindowLoad
        {
            add { onLoad += value; }
            remove { onLoad -= value; }
        }


        private EventHandler onClose;
        private EventHandler onLoad;
        private EventHandler onClosed;
        protected void RaiseOnClose()
        {
            // The delegate is null while nobody is subscribed, hence the check.
            if (onClose != null) onClose(this, EventArgs.Empty);
        }

        protected void RaiseOnLoad()
        {
            if (onLoad != null) onLoad(this, EventArgs.Empty);
        }

        protected void RaiseOnClosed()
        {
            if (onClosed != null) onClosed(this, EventArgs.Empty);        
        }


        /// <summary>
        /// Windows can be closed unless a subclass turns this off.
        /// </summary>
        protected bool closeable = true;

        public Control AsControl
        {
            get { return this; }
        }

           
        protected List<MenuItem> rightMenuItems = new List<MenuItem>();
               
    }
}
