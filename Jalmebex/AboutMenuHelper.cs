/*
 * Adds one extra item to a WPF window's system menu and runs a callback when the user picks it.
 * The constructor stores the callback, hooks the window's message procedure, then inserts the menu
 * item. WndProc reacts only to WM_SYSCOMMAND messages whose id is MYMENU1. The window must already
 * have its HwndSource when the constructor runs, or FromVisual returns null and AddHook fails.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Jalmebex.Util;

namespace Jalmebex
{
    class AboutMenuHelper
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int MF_BYPOSITION = 0x400;
        public const int MYMENU1 = 1000;
        public const int MYMENU2 = 1001;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIDNewItem, string lpNewItem);

        private Action MenuClickAction;

        private void AddAboutMenu(Window wnd)
        {
            IntPtr hwndSysMenu = GetSystemMenu(new WindowInteropHelper(wnd).Handle, false);
            Localizer loc = new Localizer();
            // MF_BYPOSITION makes 5 a zero-based position in the menu rather than a command id,
            // and MYMENU1 becomes the id that WndProc later matches.
            InsertMenu(hwndSysMenu, 5, MF_BYPOSITION, AboutMenuHelper.MYMENU1, loc["ph2About"]);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == AboutMenuHelper.WM_SYSCOMMAND)
            {
                Int32 id = wParam.ToInt32();

                if (id == AboutMenuHelper.MYMENU1)
                {
                    if (MenuClickAction != null)
                    {
                        MenuClickAction();
                    }
                }
            }

            // Returning zero without setting handled lets default processing go on, so the
            // standard system commands still work.
            return IntPtr.Zero;
        }

        internal AboutMenuHelper(Window wnd, Action onClickAction)
        {
            MenuClickAction = onClickAction;

            HwndSource src = PresentationSource.FromVisual(wnd) as HwndSource;
            src.AddHook(new HwndSourceHook(WndProc));
            AddAboutMenu(wnd);
        }
    }
}
