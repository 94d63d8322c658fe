using System;
using System.Runtime.InteropServices;

namespace DeskUpdate.Notifier
{
    /// <summary>
    /// The information classes that GetTokenInformation is asked for, with Windows' values.
    /// </summary>
    internal enum TOKEN_INFORMATION_CLASS
    {
        TokenElevationType = 18,
        TokenLinkedToken = 19
    }

    /// <summary>
    /// The impersonation level of a duplicated token, with Windows' values.
    /// </summary>
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityIdentification = 1
    }

    /// <summary>
    /// The Windows API functions that the notifier and its dialog call.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The Close item of a window's system menu.
        /// </summary>
        internal const uint SC_CLOSE = 0xF060;

        /// <summary>
        /// Disables a menu item and shows it grayed.
        /// </summary>
        internal const uint MF_GRAYED = 0x00000001;

        /// <summary>
        /// Returns the system menu of a window; bRevert false asks for the window's own copy.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Enables, disables or grays a menu item; returns the item's previous state.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Brings the thread that created the window to the foreground and activates the window.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// SetLastError lets Win32Exception report why the token could not be opened.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool OpenProcessToken(IntPtr hProcess, uint desiredAccess, out SafeTokenHandle hToken);

        /// <summary>
        /// Writes the requested information about the token into tokenInformation.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetTokenInformation(SafeTokenHandle hToken, TOKEN_INFORMATION_CLASS tokenInfoClass, IntPtr pTokenInfo, int tokenInfoLength, out int returnLength);

        /// <summary>
        /// Creates an impersonation token that duplicates an existing token.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DuplicateToken(SafeTokenHandle existingTokenHandle, SECURITY_IMPERSONATION_LEVEL impersonationLevel, out SafeTokenHandle duplicateTokenHandle);
    }
}
