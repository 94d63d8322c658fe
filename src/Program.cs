using log4net;
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DeskUpdate.Notifier
{
    internal static class Program
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [STAThread]
        private static void Main()
        {
            // Built-in Users get full control on each log file, so processes under other accounts
            // can write the same log.
            foreach (log4net.Appender.IAppender appender in _log.Logger.Repository.GetAppenders())
            {
                var fileAppender = appender as log4net.Appender.FileAppender;
                if (fileAppender != null)
                {
                    DeskUpdateNotifier.SetFileAccessControl(fileAppender.File);
                }
            }
            _log.Info("DeskUpdateNotifier started.");

            // Scheduler enabled?
            if (!DeskUpdateNotifier.IsEnabled())
            {
                // Exits before the mutex is taken, so a disabled notifier never blocks a later
                // instance.
                _log.Info("Scheduler is not enabled. Returning.");
                return;
            }
            try
            {
                // Another process with a different session id will not helpful.
                // Only one process is enough.
                bool processAllowed;
                // Explicitly use a global named mutex, so it doesn't matter
                // if the process is running in the Console- or Desktop-Session.
                using (Mutex m = new Mutex(true, "Global\\{994FA823-916E-4D55-B618-91729694614B}", out processAllowed))
                {
                    // ApplicationContext in order not to block a background thread that is launched first.
                    if (processAllowed)
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        // Run blocks until Application.Exit. The mutex is held until then, so a
                        // second start gets processAllowed false and ends at once.
                        Application.Run(new DeskUpdateNotifier());
                    }
                }
            }
            catch (Exception ex)
            {
                // Constructor failures, such as a malformed known-packages file, end up here and
                // are logged.
                _log.Error("Exception", ex);
            }

            _log.Info("DeskUpdateNotifier finished.");
        }
    }
}
