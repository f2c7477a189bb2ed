/*
 * Turns raw mouse presses on any control into two script events. A press released within LongTapMs
 * fires std.on_select. A press held until the shared timer ticks fires std.on_alt_select, and its
 * later release then fires nothing. Controls are wired by AssignTo, and one static timer serves
 * them all.
 */
using System;
using System.Windows.Forms;

namespace LorleRen.MiriRex.StdLib.EventTypes
{
    class OnQuit
    {
    }
    public class MouseEvents
    {
        static int LongTapMs = 500;
        static Timer longTapTimer;

        static MouseEvents() {
            longTapTimer = new Timer();
            longTapTimer.Tick += new EventHandler(longTapTimer_Tick);
        }

        public static void AssignTo(Control control)
        {
            control.MouseDown += new MouseEventHandler(control_MouseDown);
            control.MouseUp += new MouseEventHandler(control_MouseUp);
        }

        private static void control_MouseDown(object sender, MouseEventArgs e)
        {
            longTapTimer.Interval = LongTapMs;
            longTapTimer.Enabled = true;

            // Store last mouse position for edit action
            Core.Program.LastMousePosition = new System.Drawing.Point(e.X, e.Y);
        }

        private static void control_MouseUp(object sender, MouseEventArgs e)
        {
            // Still enabled means the tick has not fired, so this press was a short tap.
            if (longTapTimer.Enabled)
            {
                longTapTimer.Enabled = false;

                MvInterface.GS.Executor.HandleEvent("std.on_select");
            }
        }

        static void longTapTimer_Tick(object sender, EventArgs e)
        {
            longTapTimer.Enabled = false;

            MvInterface.GS.Executor.HandleEvent("std.on_alt_select");
        }
    }
}
