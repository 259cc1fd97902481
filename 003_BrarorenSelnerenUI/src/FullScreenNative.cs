/*
 * Copies the MINMAXINFO behind lParam, fills its maximized position and size from the nearest
 * monitor's work area measured against the full monitor area, sets the minimum track size, and
 * writes the structure back to lParam. The window's message hook must call it with the message's
 * own hwnd and lParam.
 */
using System;
using System.Runtime.InteropServices;

namespace Braroren.Selneren.UI
{
    /// <summary>
    /// Answers WM_GETMINMAXINFO for a borderless window: maximized, it fills the work area of the
    /// monitor it is on (the taskbar stays visible), and it can't be sized below the minimum.
    /// </summary>
    internal static class FullScreenNative
    {
        /// <summary>
        /// Asks MonitorFromWindow for the nearest monitor rather than none when the window touches
        /// no monitor.
        /// </summary>
        private const int MonitorDefaultToNearest = 0x00000002;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Field order matches the native layout, since the structure is copied to and from the
        /// message's unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

        public static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam, int minWidth, int minHeight)
        {
            var mmi = Marshal.PtrToStructure<MINMAXINFO>(lParam);

            var monitor = MonitorFromWindow(hwnd, MonitorDefaultToNearest);
            if (monitor != IntPtr.Zero)
            {
                // GetMonitorInfo requires cbSize set to the structure's size.
                var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
                if (GetMonitorInfo(monitor, ref info))
                {
                    var work = info.rcWork;
                    var area = info.rcMonitor;
                    // Position is relative to the monitor: a left taskbar with area.left 0 and
                    // work.left 40 gives x 40, and the width is work.right minus work.left.
                    mmi.ptMaxPosition.x = Math.Abs(work.left - area.left);
                    mmi.ptMaxPosition.y = Math.Abs(work.top - area.top);
                    mmi.ptMaxSize.x = Math.Abs(work.right - work.left);
                    mmi.ptMaxSize.y = Math.Abs(work.bottom - work.top);
                }
            }

            // Set even when the monitor lookup fails, so the minimum size always applies.
            mmi.ptMinTrackSize.x = minWidth;
            mmi.ptMinTrackSize.y = minHeight;

            Marshal.StructureToPtr(mmi, lParam, true);
        }
    }
}
