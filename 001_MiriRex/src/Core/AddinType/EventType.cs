/*
 * Wraps an event addin type and forwards attaching to and detaching from a Windows Forms control
 * to the base Addin's Execute, naming the method and passing the control with its runtime type as
 * the parameter signature.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.AddinType
{
    internal class EventType : Addin
    {
        public EventType(Type addinClass, ref XmlTextReader reader, string name)
            : base(addinClass, ref reader, false)
        {
        }

        public void AssignTo(Control control)
        {
            Program.Log.Add("Control type: " + control.GetType() + "Control hascode: " + control.GetHashCode(), MvInterface.LogLevel.DEBUG);

            // The control's runtime type, not Control, is passed as the parameter type, so the
            // addin's method is looked up for that specific control class.
            this.Execute("AssignTo", new Type[] { control.GetType() }, new object[] { control });
        }

        public void DetachFrom(Control control)
        {
            this.Execute("Detach", new Type[] { control.GetType() }, new object[] { control });
        }
    }
}
