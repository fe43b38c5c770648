/*
 * Keeps the control panel window reachable when displays change. InitializeSource hooks WndProc
 * into the window's message loop. On each display-change message, the window's top-left corner is
 * tested against every screen's working area. If it lies on none, SetDefaultWindowPosition
 * restores the window and moves it to the primary screen's working-area corner, or to 0,0 when no
 * screen is primary.
 */
using MAMP.Windows;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Interop;

namespace MAMP.Helpers
{
    using System;
    using System.Text;
    using MAMPLib.Settings;

    public class WndProcHelper
    {
        private ControlPanel wnd;

        public WndProcHelper(ControlPanel wnd)
        {
            this.wnd = wnd;
        }

        /// <summary>
        /// check if window was draw on screen which does not exists. Can happen when using more display setup and moving 
        /// mamp and then disconnecting some screens
        /// </summary>
        public bool  CheckScreenBoundries(double dblTop, double dblLeft, double dblWidth, double dblHeight)
        {
            var i = 0;

            var screens = System.Windows.Forms.Screen.AllScreens;
            int cnt = screens.GetUpperBound(0);
            StringBuilder s = new StringBuilder();

            var valid = false;

            for (i = 0; i <= cnt; i++) //it is always higher than 0 (primary screen)
            {
                s.AppendLine("Device Name: " + screens[i].DeviceName);
                s.AppendLine("Bounds: " + screens[i].Bounds.ToString());
                s.AppendLine("Type: " + screens[i].GetType().ToString());
                s.AppendLine("Working Area: " + screens[i].WorkingArea.ToString());
                s.AppendLine("Primary Screen: " + screens[i].Primary.ToString());

                // Only the top-left corner is tested, truncated to int and inclusive at both
                // edges. Example: with one screen whose working area is 0,0 1920x1040, a window at
                // left -1500 gives false, while left 1920 still counts as on screen.
                if ((int)dblLeft >= screens[i].WorkingArea.X)
                {
                    if ((int)dblLeft <= (screens[i].WorkingArea.X + screens[i].WorkingArea.Width))
                    {
                        if ((int)dblTop >= screens[i].WorkingArea.Y)
                        {
                            if ((int)dblTop <= screens[i].WorkingArea.Y + screens[i].WorkingArea.Height)
                            {
                                valid = true;
                            }
                        }
                    }
                }
            }

            return valid;
        }

        public void InitializeSource()
        {
            // Needs the window to have a presentation source already, that is, after it is shown
            // or its source is initialized; before that FromVisual gives null and AddHook throws.
            var hwndSource = PresentationSource.FromVisual(this.wnd) as HwndSource;
            hwndSource.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var WM_DISPLAYCHANGE = 0x007E;

            if (msg == WM_DISPLAYCHANGE)
            {
                var valid = CheckScreenBoundries(this.wnd.Top, this.wnd.Left, this.wnd.Width, this.wnd.Height);

                if (!valid)
                {
                    SetDefaultWindowPosition();
                }
            }

            // handled is never set and zero is returned, so every message, including the display
            // change, still reaches the window's normal processing.
            return IntPtr.Zero;
        }

        private void SetDefaultWindowPosition()
        {
            var i = 0;

            var screens = System.Windows.Forms.Screen.AllScreens;
            int cnt = screens.GetUpperBound(0);
            StringBuilder s = new StringBuilder();

            var valid = false;

            for (i = 0; i <= cnt; i++) //it is always higher than 0 (primary screen)
            {
                s.AppendLine("Device Name: " + screens[i].DeviceName);
                s.AppendLine("Bounds: " + screens[i].Bounds.ToString());
                s.AppendLine("Type: " + screens[i].GetType().ToString());
                s.AppendLine("Working Area: " + screens[i].WorkingArea.ToString());
                s.AppendLine("Primary Screen: " + screens[i].Primary.ToString());

                if (screens[i].Primary)
                {
                    valid = true;
                    // Restores the window before moving it to the top-left corner of the primary
                    // working area.
                    this.wnd.WindowState = WindowState.Normal;
                    this.wnd.Top = screens[i].WorkingArea.Y;
                    this.wnd.Left = screens[i].WorkingArea.X;
                }
            }

            // Fallback when no screen reports itself as primary.
            if (!valid)
            {
                this.wnd.WindowState = WindowState.Normal;
                this.wnd.Top = 0;
                this.wnd.Left = 0;
            }
        }
    }
}
