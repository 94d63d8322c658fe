/*
 * Mirrors the native flash-window settings record; sequential layout keeps field order for
 * marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace DeskUpdate.Notifier
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }
}
