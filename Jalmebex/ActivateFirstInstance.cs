/*
 * Brings the main window of another process to the front and restores it to normal size through
 * two user32 calls; App uses it when a second copy starts.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalmebex
{
    public class ActivateFirstInstance
    {
        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int showParam);

        /// <summary>
        /// Returns true whatever the two native calls report.
        /// </summary>
        public bool SetForegroundWindowOwn(IntPtr hWndToBack, IntPtr hWnd)
        {
            SetForegroundWindow(hWnd);
            ShowWindow(hWnd, SW_SHOWNORMAL);

            return true;
        }
    }
}
