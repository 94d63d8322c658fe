using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeskUpdate.Notifier.Tests
{
    /// <summary>
    /// What DeskUpdate and its installer leave for the notifier: the registry values and the files
    /// in its folder. Each test starts from an enabled notifier with no files.
    /// </summary>
    internal static class Host
    {
        internal const string KeyPath = @"SOFTWARE\Pelvitia\DeskUpdate";
        internal static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Pelvitia\DeskUpdate");
        internal static readonly string ScanResult = Path.Combine(Folder, "DeskUpdateScanResult.xml");
        internal static readonly string KnownPackages = Path.Combine(Folder, "DeskUpdateNotifier.xml");
        internal static readonly string WebStatus = Path.Combine(Folder, "webstatus.dat");
        internal static readonly string StubFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));
        internal static readonly string StubLog = Path.Combine(StubFolder, "DeskUpdate.log");

        /// <summary>
        /// Enables the notifier, answers the consent question with Yes and removes all else.
        /// </summary>
        internal static void Reset()
        {
            foreach (Process p in Process.GetProcessesByName("DeskUpdate"))
            {
                p.Kill();
                p.WaitForExit();
            }
            Directory.CreateDirectory(Folder);
            foreach (string file in new[] { ScanResult, KnownPackages, StubLog, Path.Combine(Folder, "DeskUpdateNotifier.log") })
            {
                File.Delete(file);
            }
            File.WriteAllBytes(WebStatus, new byte[] { 1 });
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
            Set("AutomaticUpdateCheckEnabled", 1);
            Set("InstallPath", StubFolder);
        }

        /// <summary>
        /// Leaves the consent question unanswered, with the first start 49 hours back, so it is asked.
        /// </summary>
        internal static void Unanswered()
        {
            File.Delete(WebStatus);
            Set("FirstStartup", DateTime.Now.AddHours(-49).ToString());
        }

        /// <summary>
        /// Writes a registry value, or deletes it for null, and flushes it for other processes.
        /// </summary>
        internal static void Set(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
                key.Flush();
            }
        }

        /// <summary>
        /// Writes a scan result as DeskUpdate does, one Package element per ID; null leaves out the ID.
        /// </summary>
        internal static void WriteScanResult(params string[] ids)
        {
            File.WriteAllText(ScanResult, "<DeskUpdateScanResult><Packages>"
                + string.Concat(ids.Select(id => id == null ? "<Package/>" : "<Package ID=\"" + id + "\"/>"))
                + "</Packages></DeskUpdateScanResult>");
        }

        internal static string[] StubCalls()
        {
            return File.Exists(StubLog) ? File.ReadAllLines(StubLog) : new string[0];
        }

        /// <summary>
        /// Polls until the condition holds or the time is up, and returns the last answer.
        /// </summary>
        internal static bool Wait(Func<bool> condition, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }

    /// <summary>
    /// Runs a notifier as Program does, Application.Run on an STA thread, in an application domain
    /// of its own, which stands for the process: Mono's Windows Forms keep their state in statics.
    /// A test looks at it and clicks through this object, on the notifier's thread.
    /// </summary>
    internal sealed class NotifierRun : MarshalByRefObject, IDisposable
    {
        private readonly ManualResetEventSlim ready = new ManualResetEventSlim();
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();
        private Control invoker;
        private DeskUpdateNotifier notifier;
        private string failure;

        /// <summary>
        /// Starts a notifier in a new application domain.
        /// </summary>
        internal static NotifierRun Start()
        {
            AppDomain domain = AppDomain.CreateDomain("notifier", null, AppDomain.CurrentDomain.SetupInformation);
            NotifierRun run = (NotifierRun)domain.CreateInstanceAndUnwrap(typeof(NotifierRun).Assembly.FullName, typeof(NotifierRun).FullName);
            run.Run();
            return run;
        }

        public void Run()
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    this.invoker = new Control();
                    this.invoker.CreateControl();
                    this.notifier = new DeskUpdateNotifier();
                    this.ready.Set();
                    Application.Run(this.notifier);
                }
                catch (Exception ex)
                {
                    this.failure = ex.ToString();
                }
                this.ready.Set();
                this.done.Set();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(this.ready.Wait(10000), "the notifier did not start");
            Assert.Null(this.failure);
        }

        /// <summary>
        /// True once Application.Run has returned.
        /// </summary>
        public bool Exited
        {
            get { return this.done.IsSet; }
        }

        public bool IconVisible
        {
            get { return this.Exited ? this.Icon != null && this.Icon.Visible : this.Invoke(() => this.Icon != null && this.Icon.Visible); }
        }

        /// <summary>
        /// The texts of the balloons shown, title and message.
        /// </summary>
        public string[] Balloons
        {
            get
            {
                return this.Invoke(() => Application.OpenForms.Cast<Form>()
                    .Where(f => f.GetType().Name == "BalloonWindow" && f.Visible)
                    .Select(f => Field(f, "title") + "|" + Field(f, "text")).ToArray());
            }
        }

        public int Dialogs
        {
            get { return this.Invoke(() => this.OpenDialogs().Length); }
        }

        /// <summary>
        /// Clicks an item of the tray icon's menu.
        /// </summary>
        public void ClickMenu(int index)
        {
            this.Invoke(() =>
            {
                this.Icon.ContextMenu.MenuItems[index].PerformClick();
                return true;
            });
        }

        /// <summary>
        /// Clicks a button of the consent dialog by its name.
        /// </summary>
        public void ClickDialog(string button)
        {
            this.Invoke(() =>
            {
                ((Button)this.OpenDialogs().Single().Controls[button]).PerformClick();
                return true;
            });
        }

        /// <summary>
        /// Closes the consent dialog as its title bar would, then asks the application to exit.
        /// </summary>
        public void CloseDialog()
        {
            this.Invoke(() =>
            {
                this.OpenDialogs().Single().Close();
                Application.Exit();
                return true;
            });
        }

        public void Dispose()
        {
            if (!this.Exited)
            {
                this.Invoke(() =>
                {
                    // An open dialog refuses the exit; No closes it and ends the notifier.
                    foreach (FormAskPermission dialog in this.OpenDialogs())
                    {
                        ((Button)dialog.Controls["btnNo"]).PerformClick();
                    }
                    Application.Exit();
                    return true;
                });
            }
            Assert.True(this.done.Wait(10000), "the notifier did not exit");
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private NotifyIcon Icon
        {
            get { return (NotifyIcon)typeof(DeskUpdateNotifier).GetField("notify", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.notifier); }
        }

        private FormAskPermission[] OpenDialogs()
        {
            return Application.OpenForms.OfType<FormAskPermission>().Where(f => f.Visible).ToArray();
        }

        private T Invoke<T>(Func<T> function)
        {
            IAsyncResult result = this.invoker.BeginInvoke(function);
            Assert.True(result.AsyncWaitHandle.WaitOne(10000), "the notifier's thread does not answer");
            return (T)this.invoker.EndInvoke(result);
        }

        private static string Field(object o, string name)
        {
            return (string)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }
}
