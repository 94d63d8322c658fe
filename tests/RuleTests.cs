/*
 * Tests the rules that the jobs rest on. These are which registry value enables the notifier, when
 * the consent question is asked, and that the dialog closes only through Yes or No. They also
 * cover which scan results show the icon and a balloon, and when a held mutex or a running
 * DeskUpdate keeps it quiet. Like JobTests, each test starts from Host.Reset.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DeskUpdate.Notifier.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        public RuleTests()
        {
            Host.Reset();
        }

        /// <summary>
        /// Whether the user is in the root group, which Mono counts as the administrators group.
        /// </summary>
        internal static bool InRootGroup()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        [Fact]
        public void IsEnabled_OnlyTheValue1Enables()
        {
            // Reset stored 1, the only value that enables; 0, 2, a missing value and a missing key
            // all disable.
            Assert.True(DeskUpdateNotifier.IsEnabled());
            Host.Set("AutomaticUpdateCheckEnabled", 0);
            Assert.False(DeskUpdateNotifier.IsEnabled());
            Host.Set("AutomaticUpdateCheckEnabled", 2);
            Assert.False(DeskUpdateNotifier.IsEnabled());
            Host.Set("AutomaticUpdateCheckEnabled", null);
            Assert.False(DeskUpdateNotifier.IsEnabled());
            // The key exists here because Set created it, so deleting it without the false flag
            // does not throw.
            Registry.LocalMachine.DeleteSubKeyTree(Host.KeyPath);
            Assert.False(DeskUpdateNotifier.IsEnabled());
        }

        /// <summary>
        /// Each row gives hours since first start, whether the answer file stays, and whether a
        /// dialog is expected. For example, 49 hours unanswered asks, 47 hours does not, and a
        /// stored answer suppresses it even at 49 hours.
        /// </summary>
        [Theory]
        [InlineData(49.0, false, true)]
        [InlineData(47.0, false, false)]
        [InlineData(null, false, false)]
        [InlineData(double.NaN, false, false)]
        [InlineData(49.0, true, false)]
        public void Consent_AskedOnlyAfter48HoursWithoutAnswer(double? hoursAgo, bool answered, bool asks)
        {
            if (!answered)
            {
                File.Delete(Host.WebStatus);
            }
            // Null deletes FirstStartup, and NaN stands for a value that does not parse as a date;
            // neither asks.
            Host.Set("FirstStartup", hoursAgo == null ? null : double.IsNaN(hoursAgo.Value) ? "not a date" : DateTime.Now.AddHours(-hoursAgo.Value).ToString());
            using (NotifierRun run = NotifierRun.Start())
            {
                // Two ticks pass; a second dialog would open on the first of them.
                Thread.Sleep(2500);
                Assert.Equal(asks ? 1 : 0, run.Dialogs);
            }
        }

        [Fact]
        public void ConsentDialog_RefusesEveryCloseButYesOrNo()
        {
            Host.Unanswered();
            using (NotifierRun run = NotifierRun.Start())
            {
                // Closing the dialog and asking the application to exit must leave the dialog
                // open, the notifier running and no answer stored.
                run.CloseDialog();
                Thread.Sleep(1500);
                Assert.Equal(1, run.Dialogs);
                Assert.False(run.Exited);
                Assert.False(File.Exists(Host.WebStatus));
                run.ClickDialog("btnYes");
                Assert.Equal(0, run.Dialogs);
            }
        }

        /// <summary>
        /// Each row gives the scan file's contents, or null for no file, and whether the icon
        /// shows. P1 is already known, and an ID-less Package also shows the icon, but neither
        /// brings a balloon. Empty packages, an empty file, truncated XML and a missing file keep
        /// the icon hidden.
        /// </summary>
        [Theory]
        [InlineData("<DeskUpdateScanResult><Packages><Package ID=\"P1\"/></Packages></DeskUpdateScanResult>", true)]
        [InlineData("<DeskUpdateScanResult><Packages><Package/></Packages></DeskUpdateScanResult>", true)]
        [InlineData("<DeskUpdateScanResult><Packages></Packages></DeskUpdateScanResult>", false)]
        [InlineData("", false)]
        [InlineData("<DeskUpdateScanResult><Packages>", false)]
        [InlineData(null, false)]
        public void Tray_BalloonOnlyForAnUnknownID(string scanResult, bool icon)
        {
            // Listing P1 as known makes the first row's package not new.
            File.WriteAllText(Host.KnownPackages, "<DeskUpdateKnownPackages><Package ID=\"P1\"/></DeskUpdateKnownPackages>");
            if (scanResult != null)
            {
                File.WriteAllText(Host.ScanResult, scanResult);
            }
            using (NotifierRun run = NotifierRun.Start())
            {
                Thread.Sleep(1500);
                Assert.Equal(icon, run.IconVisible);
                Assert.Empty(run.Balloons);
            }
        }

        [Fact]
        public void Tray_DeskUpdateMutexKeepsTheTickQuiet()
        {
            Host.WriteScanResult("P1");
            // The test thread owns the named mutex from creation, so the notifier's checks stay
            // quiet until it is released and closed.
            using (Mutex mutex = new Mutex(true, "Global\\{7792B04F-A36F-4faa-99F5-F3082F7AC5FA}"))
            using (NotifierRun run = NotifierRun.Start())
            {
                Thread.Sleep(1500);
                Assert.False(run.IconVisible);
                mutex.ReleaseMutex();
                mutex.Close();
                Assert.True(Host.Wait(() => run.IconVisible));
            }
        }

        [Fact]
        public void OpenDeskUpdate_Running_IsNotStartedTwice()
        {
            Host.WriteScanResult("P1");
            using (NotifierRun run = NotifierRun.Start())
            {
                run.ClickMenu(0);
                Assert.True(Host.Wait(() => Host.StubCalls().Length == 1));
                // The program started by the first click is still running, so the settings item
                // must add no call to the log.
                run.ClickMenu(1);
                Thread.Sleep(1000);
                Assert.Equal(new[] { "/startscanweb" }, Host.StubCalls());
            }
        }
    }
}
