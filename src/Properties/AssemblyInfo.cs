using System.Runtime.CompilerServices;

// log4net reads its configuration from the application's config file and follows its changes.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
[assembly: InternalsVisibleTo("DeskUpdateNotifier.Tests")]
