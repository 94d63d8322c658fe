using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace DeskUpdate.Notifier
{
    /// <summary>
    /// Represents a wrapper class for a token handle.
    /// </summary>
    internal sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SafeTokenHandle"/> class.
        /// </summary>
        private SafeTokenHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeTokenHandle"/> class.
        /// </summary>
        /// <param name="handle">An <see cref="System.IntPtr"/> object that
        /// represents the pre-existing handle to use.</param>
        internal SafeTokenHandle(IntPtr handle)
            : base(true)
        {
            // The wrapper now owns the handle and closes it on release, so the caller must not
            // close it separately.
            this.SetHandle(handle);
        }

        /// <summary>
        /// When overridden in a derived class, executes the code
        /// required to free the handle.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the handle is released successfully;
        /// otherwise, in the event of a catastrophic failure,
        /// <c>false</c>. In this case, it generates a releaseHandleFailed
        /// Managed Debugging Assistant (MDA).
        /// </returns>
        protected override bool ReleaseHandle()
        {
            // The base class treats 0 and -1 as invalid, so this is never called for them.
            return SafeTokenHandle.CloseHandle(this.handle);
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a close failed.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
