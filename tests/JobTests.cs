/*
 * Tests each job of the notifier end to end against the registry values and files that Host
 * prepares. Two tests start the built executable as a separate process and read its log file. The
 * others run the notifier in its own application domain through NotifierRun, click its menu or
 * dialog, and read what it wrote. Tests run one at a time because they share one machine-wide
 * registry key and folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DeskUpdate.Notifier.Tests
{
    /// <summary>
    /// One test for each job of the notifier, driven as Program joins it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from an enabled
        /// notifier, a stored Yes answer and no scan result.
        /// </summary>
        public JobTests()
        {
            Host.Reset();
        }

        private static Process StartExe()
        {
            // The path is quoted so that a folder name with spaces reaches mono as a single
            // argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeskUpdateNotifier.exe") + "\"");
            info.UseShellExecute = false;
            return Process.Start(info);
        }

        private static string NotifierLog()
        {
            string log = Path.Combine(Host.Folder, "DeskUpdateNotifier.log");
            // A missing log reads as empty, so a polling condition keeps waiting instead of
            // throwing.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        [Fact]
        public void Start_Enabled_RunsAndWritesLog()
        {
            using (Process exe = StartExe())
            {
                try
                {
                    // The log text is the failure message, which shows what the notifier did
                    // write.
                    Assert.True(Host.Wait(() => NotifierLog().Contains("DeskUpdateNotifier started.")), NotifierLog());
                    // False means the process was still running after two seconds, since an
                    // enabled notifier stays alive.
                    Assert.False(exe.WaitForExit(2000));
                }
                finally
                {
                    // Kill runs in finally because an enabled notifier would never exit by itself
                    // and would outlive the test.
                    exe.Kill();
                }
            }
        }

        [Fact]
        public void Start_Disabled_ExitsAtOnceAndLogsWhy()
        {
            Host.Set("AutomaticUpdateCheckEnabled", 0);
            using (Process exe = StartExe())
            {
                // With the value 0, the process must end by itself within five seconds.
                Assert.True(exe.WaitForExit(5000));
            }
            Assert.Contains("Scheduler is not enabled. Returning.", NotifierLog());
        }

        [Fact]
        public void Consent_Yes_Stores01AndGoesOn()
        {
            Host.Unanswered();
            Host.WriteScanResult("P1");
            using (NotifierRun run = NotifierRun.Start())
            {
                // The unanswered question opens exactly one dialog, and the icon stays hidden
                // until it is answered.
                Assert.Equal(1, run.Dialogs);
                Assert.False(run.IconVisible);
                run.ClickDialog("btnYes");
                // Unanswered deleted this file, so a single byte 1 here shows that Yes wrote it.
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Host.WebStatus));
                Assert.True(Host.Wait(() => run.IconVisible));
                Assert.False(run.Exited);
            }
        }

        [Fact]
        public void Consent_No_Stores00AndExits()
        {
            Host.Unanswered();
            using (NotifierRun run = NotifierRun.Start())
            {
                run.ClickDialog("btnNo");
                Assert.True(Host.Wait(() => run.Exited));
                // No ends the notifier and stores a single byte 0.
                Assert.Equal(new byte[] { 0 }, File.ReadAllBytes(Host.WebStatus));
            }
        }

        [Fact]
        public void Tray_NewScanResult_ShowsIconAndBalloon()
        {
            using (NotifierRun run = NotifierRun.Start())
            {
                // The scan result is written only after the start, so the icon appearing shows
                // that the notifier keeps checking the file while it runs.
                Assert.False(run.IconVisible);
                Host.WriteScanResult("P1", "P2");
                Assert.True(Host.Wait(() => run.IconVisible));
                string message = Properties.Resources.BaloonNowPackagesAvailable;
                // For a user outside the administrator role, the expected message gets the
                // admin-rights text on a second line.
                if (!RuleTests.InRootGroup())
                {
                    message = message + Environment.NewLine + Properties.Resources.AdminRightsNeeded;
                }
                Assert.True(Host.Wait(() => run.Balloons.Length == 1));
                // Balloons reports each balloon as title, a bar, then message.
                Assert.Equal(Properties.Resources.BaloonTitle + "|" + message, run.Balloons.Single());
            }
        }

        [Fact]
        public void OpenDeskUpdate_MenuFirstItem_StoresKnownIDsAndStartsScan()
        {
            Host.WriteScanResult("P1", "P2");
            using (NotifierRun run = NotifierRun.Start())
            {
                run.ClickMenu(0);
                // The stub log records one line per start, holding the arguments it was given.
                Assert.True(Host.Wait(() => Host.StubCalls().Length == 1));
                Assert.Equal("/startscanweb", Host.StubCalls().Single());
                // The known-packages file must hold each ID from the scan result in exactly this
                // form.
                Assert.Contains("<Package ID=\"P1\" />", File.ReadAllText(Host.KnownPackages));
                Assert.Contains("<Package ID=\"P2\" />", File.ReadAllText(Host.KnownPackages));
            }
        }

        [Fact]
        public void Settings_MenuSecondItem_StartsSettings()
        {
            Host.WriteScanResult("P1");
            using (NotifierRun run = NotifierRun.Start())
            {
                run.ClickMenu(1);
                Assert.True(Host.Wait(() => Host.StubCalls().Length == 1));
                Assert.Equal("/settings", Host.StubCalls().Single());
            }
        }

        [Fact]
        public void Quit_DisabledWhileRunning_HidesIconAndExits()
        {
            Host.WriteScanResult("P1");
            using (NotifierRun run = NotifierRun.Start())
            {
                Assert.True(Host.Wait(() => run.IconVisible));
                Host.Set("AutomaticUpdateCheckEnabled", 0);
                // Clearing the flag while the notifier runs must end it within two seconds.
                Assert.True(Host.Wait(() => run.Exited, 2000));
                // Once it has exited, IconVisible reads the icon directly, because the notifier's
                // thread no longer answers Invoke.
                Assert.False(run.IconVisible);
            }
        }
    }
}
