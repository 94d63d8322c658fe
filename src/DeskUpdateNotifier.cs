/*
 * Runs as a windowless tray notifier while the machine-wide automatic update check is enabled in
 * the registry. It watches a shared scan-result XML file and shows an icon when packages are
 * listed, plus a balloon when any package ID is not yet in the known set. Watcher callbacks
 * re-read the file and set the pending showIcon/showBaloon flags under syncObject. A one-second UI
 * timer applies those flags, but only after checking the enable value, a stored consent answer and
 * a global mutex. Clicking the icon, the balloon or a menu item records every listed ID as known
 * in a second XML file, then launches or focuses the main DeskUpdate application.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace DeskUpdate.Notifier
{
    /// <summary>
    /// Derives from ApplicationContext so the message loop runs without a main form until
    /// Application.Exit is called.
    /// </summary>
    internal class DeskUpdateNotifier : ApplicationContext
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Access rights requested on the process token; IsUserInAdminGroup needs to query the
        /// token's information and to duplicate it.
        /// </summary>
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_QUERY = 0x0008;
        /// <summary>
        /// Elevation type reported for a filtered token that carries a linked full token.
        /// </summary>
        private const int TokenElevationTypeLimited = 3;

        /// <summary>
        /// Non-null only while the consent dialog is open; the timer tests it under the lock so at
        /// most one dialog exists at a time.
        /// </summary>
        private FormAskPermission formAskPermission = null;
        private NotifyIcon notify = new NotifyIcon();
        private string deskUpdateAppDataPath = null;
        private string deskUpdateScanResultXml = null;
        private string deskUpdateNotifierXml = null;
        private string deskUpdateWebStatusDat = null;
        /// <summary>
        /// A Forms timer, so timer_Tick runs on the UI thread, unlike the watcher callbacks.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Used as a set of package IDs already brought to the user's attention; every value stored
        /// is null. It starts empty, is filled from DeskUpdateNotifier.xml and only grows.
        /// </summary>
        private Dictionary<string, string> knownPackageIDs = new Dictionary<string, string>();
        /// <summary>
        /// FileSystemWatcher raises its events on thread-pool threads, which is why the flags it
        /// sets are guarded by syncObject.
        /// </summary>
        private FileSystemWatcher fsw = new FileSystemWatcher();
        private object syncObject = new object();
        /// <summary>
        /// Three states read by the timer: true means a show request is pending, false means hide,
        /// and null means the last show request was applied and nothing is pending.
        /// </summary>
        private bool? showIcon = false;
        /// <summary>
        /// Only acted on in the same tick that applies a pending showIcon == true.
        /// </summary>
        private bool showBaloon = false;
        /// <summary>
        /// Set once the consent file exists or has just been written; until then every tick stops
        /// at the consent check.
        /// </summary>
        private bool askedForPermission = false;

        internal DeskUpdateNotifier()
        {
            // Handle the ApplicationExit event.
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            // Create the context menu.
            ContextMenu ctxMenu = new ContextMenu();
            // The default item is drawn bold and does the same as a left click on the icon.
            MenuItem menuItem = new MenuItem(Properties.Resources.OpenDeskUpdate, new EventHandler(OpenDeskUpdate_Click));
            menuItem.DefaultItem = true;
            ctxMenu.MenuItems.Add(menuItem);
            ctxMenu.MenuItems.Add(Properties.Resources.Settings, new EventHandler(OpenDeskUpdateSettings_Click));
            // Create the final notifyIcon.
            notify.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            // A fixed text fits, because the icon only becomes visible when the scan result lists
            // at least one package.
            notify.Text = Properties.Resources.TooltipNewPackagesAvailable;
            notify.ContextMenu = ctxMenu;
            notify.MouseClick += new MouseEventHandler(notify_MouseClick);
            // Clicking the balloon behaves like a left click on the icon.
            notify.BalloonTipClicked += new EventHandler(notify_BalloonTipClicked);
            notify.BalloonTipClosed += new EventHandler(notify_BalloonTipClosed);
            // Create paths
            deskUpdateAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Pelvitia\DeskUpdate");
            // All three files sit in the common application data folder, so every user session
            // reads and writes the same copies.
            deskUpdateScanResultXml = Path.Combine(deskUpdateAppDataPath, "DeskUpdateScanResult.xml");
            deskUpdateNotifierXml = Path.Combine(deskUpdateAppDataPath, "DeskUpdateNotifier.xml");
            deskUpdateWebStatusDat = Path.Combine(deskUpdateAppDataPath, "webstatus.dat");
            // Create directory in file system if it doesn't already exist.
            if (!Directory.Exists(deskUpdateAppDataPath))
            {
                // The directory must exist before fsw.Path is set, because FileSystemWatcher
                // rejects a missing directory.
                Directory.CreateDirectory(deskUpdateAppDataPath);
            }
            // Create a new FileSystemWatcher and set its properties.
            fsw.Path = deskUpdateAppDataPath;
            // The filter limits events to the scan-result file name.
            fsw.Filter = Path.GetFileName(deskUpdateScanResultXml);
            // Add event handlers
            fsw.Created += new FileSystemEventHandler(fsw_Changed);
            // Creation, change and deletion all lead to a full re-read; after a deletion the flags
            // reset to false, so the icon is hidden.
            fsw.Changed += new FileSystemEventHandler(fsw_Changed);
            fsw.Deleted += new FileSystemEventHandler(fsw_Changed);
            // A rename onto or away from the watched name triggers the same re-read.
            fsw.Renamed += new RenamedEventHandler(fsw_Renamed);
            // Begin watching
            fsw.EnableRaisingEvents = true;
            // Read DeskUpdateNotifier.xml
            ReadKnownPackageIDs();
            // Check if DeskUpdateScanResult.xml exists
            CheckDeskUpdateScanResultXml();
            // Start
            timer_Tick(this, null);
            // Start a timer, checking if there are new packages.
            timer.Tick += new EventHandler(timer_Tick);
            // The direct call to timer_Tick just above applies the initial state at once; from
            // then on the state is polled every second.
            timer.Interval = 1000; // 1000 ms = 1 second
            timer.Start();
        }

        /// <summary>
        /// Only the left button acts here; a right click opens the ContextMenu attached to the
        /// icon.
        /// </summary>
        private void notify_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Marks the packages now listed as known before launching, so the next re-read
                // raises no balloon for them.
                SyncKnownPackageIDs();
                StartDeskUpdate(false);
            }
        }

        /// <summary>
        /// Handles the ApplicationExit event of the Application control.
        /// </summary>
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            // Try to hide the tray if it wasn't already closed by the user
            if (fsw != null)
            {
                // Watcher callbacks are switched off before the watcher is disposed.
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
                fsw = null;
            }
            if (notify != null)
            {
                // Hiding the icon before disposing removes the tray entry at once, instead of
                // leaving a stale icon until the mouse passes over it.
                notify.Visible = false;
                notify.Dispose();
                // The fields are nulled so that a second exit notification skips both blocks.
                notify = null;
            }
        }

        /// <summary>
        /// Handles the start, timer tick and new-content event.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Checked on every tick, so clearing the registry value ends the process within about
            // a second.
            if (!IsEnabled())
            {
                this.notify.Visible = false;
                Application.Exit();
                return;
            }
            if (!askedForPermission)
            {
                // Check if webstatus.dat exists
                if (!File.Exists(deskUpdateWebStatusDat))
                {
                    // A missing key, a missing FirstStartup value or an unparsable date leaves the
                    // dialog unshown, but the method still returns below.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pelvitia\DeskUpdate");
                    if (key != null)
                    {
                        string firstStartup = (string)key.GetValue("FirstStartup");
                        key.Close();
                        if (firstStartup != null && DateTime.TryParse(firstStartup, out DateTime dt))
                        {
                            // Example: if FirstStartup parses to 10:00 on day 1, the dialog first
                            // appears on the tick after 10:00 on day 3.
                            if (dt.AddHours(48) < DateTime.Now)
                            {
                                lock (syncObject)
                                {
                                    if (formAskPermission == null)
                                    {
                                        formAskPermission = new FormAskPermission();
                                        formAskPermission.FormClosed += new FormClosedEventHandler(formAskPermission_FormClosed);
                                        formAskPermission.Show();
                                    }
                                }
                            }
                        }
                    }
                    // While no consent file exists the method always returns here, so the icon can
                    // never appear before the question is answered.
                    return;
                }
                else
                {
                    lock (syncObject)
                    {
                        // The file already exists, for example from an earlier run, so later ticks
                        // skip the whole consent block.
                        askedForPermission = true;
                    }
                }
            }
            if (showIcon == null)
            {
                return;
            }
            // Hiding is repeated on every tick until a re-read asks for the icon again, because
            // false is never reset to null.
            if (showIcon == false)
            {
                this.notify.Visible = false;
                return;
            }
            // Only go on if the global mutex does not exist.
            try
            {
                // Opening succeeds only when some process already owns this global mutex; in that
                // case the show request stays pending and is retried on the next tick.
                Mutex.OpenExisting("Global\\{7792B04F-A36F-4faa-99F5-F3082F7AC5FA}").Close();
                return;
            }
            catch (UnauthorizedAccessException)
            {
                // The mutex exists but this user may not open it, which also counts as present;
                // only WaitHandleCannotBeOpenedException lets execution continue.
                return;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
            }
            // Show or hide the icon.
            lock (syncObject)
            {
                // showIcon is always true here, since both null and false returned above.
                this.notify.Visible = showIcon.Value;
                // Show balloon after unhiding the icon.
                if (showIcon == true)
                {
                    if (showBaloon)
                    {
                        string message = Properties.Resources.BaloonNowPackagesAvailable;
                        // Non-administrators get an extra line in the balloon; admin membership is
                        // checked through the linked full token, so an unelevated administrator
                        // does not get it.
                        if (!IsUserInAdminGroup())
                        {
                            message = message + Environment.NewLine + Properties.Resources.AdminRightsNeeded;
                        }
                        this.notify.ShowBalloonTip(0 /* ignored in modern OS versions */, Properties.Resources.BaloonTitle, message, ToolTipIcon.Info);
                    }
                }
                // Resetting to null means the balloon appears once per re-read, while the icon
                // stays visible.
                showIcon = null;
            }
        }

        private void formAskPermission_FormClosed(object sender, FormClosedEventArgs e)
        {
            // DialogResult is read before the reference is cleared under the lock.
            DialogResult r = formAskPermission.DialogResult;
            lock (syncObject)
            {
                formAskPermission = null;
                // Cancel means the dialog closed without an answer, for example at Windows
                // shutdown; nothing is stored, and the next tick may show the dialog again.
                if (r == DialogResult.Cancel)
                {
                    return;
                }
                // Yes is stored as the single byte 1 and No as 0.
                byte[] write = (r == DialogResult.Yes) ? new byte[] { 1 } : new byte[] { 0 };
                try
                {
                    using (FileStream fs = File.Create(deskUpdateWebStatusDat))
                    {
                        fs.Write(write, 0, write.Length);
                        fs.Close();
                    }
                    // Set only after a successful write; a failed write leaves it false, so the
                    // dialog can come back.
                    askedForPermission = true;
                }
                catch (IOException ex)
                {
                    _log.Error("IOException: Could not write " + deskUpdateWebStatusDat, ex);
                }
                if (r == DialogResult.No)
                {
                    // No ends the notifier after the answer has been stored.
                    Application.Exit();
                }
            }
        }

        private void fsw_Renamed(object sender, RenamedEventArgs e)
        {
            CheckDeskUpdateScanResultXml();
        }

        private void fsw_Changed(object sender, FileSystemEventArgs e)
        {
            CheckDeskUpdateScanResultXml();
        }

        private void CheckDeskUpdateScanResultXml()
        {
            // Watcher events are suspended for the whole re-read and switched back on at its end,
            // inside the lock.
            fsw.EnableRaisingEvents = false;
            lock (syncObject)
            {
                // Both flags are reset first, so a missing or unreadable file ends with the icon
                // hidden.
                showIcon = false;
                showBaloon = false;
                if (File.Exists(deskUpdateScanResultXml))
                {
                    try
                    {
                        // Polls every 100 ms, with no upper limit, until an exclusive read open
                        // succeeds, meaning no other handle holds the file.
                        while (IsFileLocked(deskUpdateScanResultXml))
                        {
                            Thread.Sleep(100);
                            _log.Debug("File is locked. Waiting...");
                        }
                        XmlDocument doc = new XmlDocument();
                        // With no resolver set, the loader fetches no external DTDs or entities.
                        doc.XmlResolver = null;
                        doc.Load(deskUpdateScanResultXml);
                        XmlNodeList packageNodes = doc.SelectNodes("/DeskUpdateScanResult/Packages/Package");
                        if (packageNodes.Count > 0)
                        {
                            // Any listed package shows the icon, whether or not it is known.
                            showIcon = true;
                            foreach (XmlNode n in packageNodes)
                            {
                                if (n.Attributes["ID"] != null)
                                {
                                    if (!knownPackageIDs.ContainsKey(n.Attributes["ID"].Value))
                                    {
                                        // Example: the scan lists A and B and the known set holds
                                        // A, so B is unknown and a balloon is requested; the loop
                                        // stops at the first unknown ID.
                                        showBaloon = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A load or parse error is logged, and the flags keep the values set so
                        // far.
                        _log.Error("Exception", ex);
                    }
                }
                fsw.EnableRaisingEvents = true;
            }
        }

        private void OpenDeskUpdateSettings_Click(object sender, EventArgs e)
        {
            SyncKnownPackageIDs();
            // The settings item passes true, which selects the /settings argument when a new
            // instance is started.
            StartDeskUpdate(true);
        }

        private void OpenDeskUpdate_Click(object sender, EventArgs e)
        {
            SyncKnownPackageIDs();
            StartDeskUpdate(false);
        }

        private void notify_BalloonTipClicked(object sender, EventArgs e)
        {
            SyncKnownPackageIDs();
            StartDeskUpdate(false);
        }

        private void notify_BalloonTipClosed(object sender, EventArgs e)
        {
            // Do nothing...
        }

        /// <summary>
        /// Fills the known set at startup; a missing file leaves it empty, so every scanned package
        /// counts as new. Load errors are not caught here.
        /// </summary>
        private void ReadKnownPackageIDs()
        {
            if (File.Exists(deskUpdateNotifierXml))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(deskUpdateNotifierXml);
                // This path matches the layout SyncKnownPackageIDs writes.
                XmlNodeList packageNodes = doc.SelectNodes("/DeskUpdateKnownPackages/Package");
                foreach (XmlNode n in packageNodes)
                {
                    if (n.Attributes["ID"] != null)
                    {
                        // Duplicate IDs are skipped, since Dictionary.Add throws on a key that
                        // already exists.
                        if (!knownPackageIDs.ContainsKey(n.Attributes["ID"].Value))
                        {
                            knownPackageIDs.Add(n.Attributes["ID"].Value, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires the scan-result file to exist, because Load throws otherwise. It merges the
        /// listed IDs into the known set, then rewrites the whole known-packages file.
        /// </summary>
        private void SyncKnownPackageIDs()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(deskUpdateScanResultXml);
            XmlNodeList packageNodes = doc.SelectNodes("/DeskUpdateScanResult/Packages/Package");
            lock (syncObject)
            {
                foreach (XmlNode n in packageNodes)
                {
                    if (n.Attributes["ID"] != null)
                    {
                        if (!knownPackageIDs.ContainsKey(n.Attributes["ID"].Value))
                        {
                            knownPackageIDs.Add(n.Attributes["ID"].Value, null);
                        }
                    }
                }
            }
            // Tested before the writer runs, because afterwards the file would always exist.
            bool setUserFileAccessControl = (!File.Exists(deskUpdateNotifierXml));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // The file is overwritten with every known ID, old and newly merged alike.
            XmlWriter writer = XmlWriter.Create(deskUpdateNotifierXml, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("DeskUpdateKnownPackages");
            foreach (string s in knownPackageIDs.Keys)
            {
                writer.WriteStartElement("Package");
                writer.WriteAttributeString("ID", s);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
            // Set per user control (Full control for users)
            if (setUserFileAccessControl)
            {
                // Only when this call created the file does it grant the built-in Users group full
                // control, so any user's notifier can later rewrite this machine-wide file.
                SetFileAccessControl(deskUpdateNotifierXml);
            }
        }

        private void StartDeskUpdate(bool openSettingsDialog)
        {
            // Without the key or its InstallPath value, the method does nothing.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pelvitia\DeskUpdate");
            if (key != null)
            {
                string installPath = (string)key.GetValue("InstallPath");
                key.Close();
                if (installPath != null)
                {
                    Process[] deskUpdateProcesses = Process.GetProcessesByName("DeskUpdate");
                    if (deskUpdateProcesses.Length > 0)
                    {
                        // A running instance is only brought to the foreground; the requested
                        // argument is not passed to it, so Settings then merely focuses the app.
                        NativeMethods.SetForegroundWindow(deskUpdateProcesses[0].MainWindowHandle);
                        return;
                    }
                    Process DeskUpdateApp = new Process();
                    // Configure the process.
                    DeskUpdateApp.StartInfo.FileName = Path.Combine(installPath, "DeskUpdate.exe");
                    if (openSettingsDialog)
                    {
                        DeskUpdateApp.StartInfo.Arguments = "/settings";
                    }
                    else
                    {
                        DeskUpdateApp.StartInfo.Arguments = "/startscanweb";
                    }
                    try
                    {
                        DeskUpdateApp.Start();
                    }
                    catch (Win32Exception ex)
                    {
                        // Native error code 1223 is ignored; any other start failure is rethrown.
                        if (ex.NativeErrorCode != 1223)
                        {
                            throw ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the current user is a member of the local Administrators group,
        /// also when the process runs with a limited (filtered) token.
        /// </summary>
        private bool IsUserInAdminGroup()
        {
            // Example: an administrator running unelevated has a limited token, so the linked full
            // token is checked and returns true. A standard user's own token is duplicated instead
            // and returns false.
            bool inAdminGroup = false;
            SafeTokenHandle hToken = null;
            SafeTokenHandle hTokenToCheck = null;
            IntPtr pElevationType = IntPtr.Zero;
            IntPtr pLinkedToken = IntPtr.Zero;
            int cbSize = 0;
            try
            {
                // Open the access token of the current process.
                if (!NativeMethods.OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_QUERY | TOKEN_DUPLICATE, out hToken))
                {
                    // A Win32Exception created without arguments takes the last native error code.
                    throw new Win32Exception();
                }
                // Vista and later: a limited token has a linked full token.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // GetTokenInformation writes the elevation type as one 32-bit integer into
                    // this unmanaged buffer.
                    cbSize = sizeof(int);
                    pElevationType = Marshal.AllocHGlobal(cbSize);
                    if (pElevationType == IntPtr.Zero)
                    {
                        throw new Win32Exception();
                    }
                    if (!NativeMethods.GetTokenInformation(hToken, TOKEN_INFORMATION_CLASS.TokenElevationType, pElevationType, cbSize, out cbSize))
                    {
                        throw new Win32Exception();
                    }
                    if (Marshal.ReadInt32(pElevationType) == TokenElevationTypeLimited)
                    {
                        // The linked token comes back as a handle, so the buffer is pointer-sized.
                        cbSize = IntPtr.Size;
                        pLinkedToken = Marshal.AllocHGlobal(cbSize);
                        if (pLinkedToken == IntPtr.Zero)
                        {
                            throw new Win32Exception();
                        }
                        if (!NativeMethods.GetTokenInformation(hToken, TOKEN_INFORMATION_CLASS.TokenLinkedToken, pLinkedToken, cbSize, out cbSize))
                        {
                            throw new Win32Exception();
                        }
                        // Wrapped in a SafeTokenHandle so the finally block closes the linked
                        // token too.
                        hTokenToCheck = new SafeTokenHandle(Marshal.ReadIntPtr(pLinkedToken));
                    }
                }
                // Otherwise check a duplicate of the original token.
                if (hTokenToCheck == null)
                {
                    // Used when there is no linked token: on older systems, or when the token is
                    // not limited.
                    if (!NativeMethods.DuplicateToken(hToken, SECURITY_IMPERSONATION_LEVEL.SecurityIdentification, out hTokenToCheck))
                    {
                        throw new Win32Exception();
                    }
                }
                WindowsIdentity id = new WindowsIdentity(hTokenToCheck.DangerousGetHandle());
                WindowsPrincipal principal = new WindowsPrincipal(id);
                inAdminGroup = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            finally
            {
                // Both handles are closed and both buffers freed on every path, including when one
                // of the native calls throws.
                if (hToken != null)
                {
                    hToken.Close();
                    hToken = null;
                }
                if (hTokenToCheck != null)
                {
                    hTokenToCheck.Close();
                    hTokenToCheck = null;
                }
                if (pElevationType != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pElevationType);
                    pElevationType = IntPtr.Zero;
                }
                if (pLinkedToken != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pLinkedToken);
                    pLinkedToken = IntPtr.Zero;
                }
            }
            return inAdminGroup;
        }

        /// <summary>
        /// Checks whether the automatic update check is enabled.
        /// </summary>
        internal static bool IsEnabled()
        {
            bool enabled = false;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pelvitia\DeskUpdate");
            if (key != null)
            {
                // True only when the machine-wide value holds the integer 1; a missing key, a
                // missing value or any other number gives false.
                int? automaticUpdateCheckEnabled = (int?)key.GetValue("AutomaticUpdateCheckEnabled");
                if (automaticUpdateCheckEnabled.HasValue && automaticUpdateCheckEnabled.Value == 1)
                {
                    enabled = true;
                }
                key.Close();
                key = null;
            }
            return enabled;
        }

        /// <summary>
        /// Grants full control on the file to the built-in users group.
        /// </summary>
        internal static void SetFileAccessControl(string fileName)
        {
            FileSecurity fileSecurity;
            try
            {
                // Static, so it can also be used for files outside this instance; it appends an
                // allow rule and keeps the existing ones.
                fileSecurity = File.GetAccessControl(fileName);
            }
            catch (PlatformNotSupportedException ex)
            {
                // No Windows ACLs on this platform: the file keeps the access it was created with.
                _log.Warn("Could not set the access control of " + fileName, ex);
                return;
            }
            // Grants FullControl to the built-in Users group, identified by its well-known SID.
            fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(fileName, fileSecurity);
        }

        private static bool IsFileLocked(string fileName)
        {
            bool locked = false;
            FileStream stream = null;
            try
            {
                // Asks for exclusive read access; an IOException is taken to mean another handle
                // currently has the file open.
                stream = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                locked = true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return locked;
        }
    }
}
