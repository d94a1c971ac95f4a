/*
 * Writes the program's log through NLog. Init loads the NLog configuration from an XML file that
 * the given assembly embeds as a resource.
 */
using System.IO;
using System.Reflection;
using NLog;
using NLog.Config;

namespace PettiCommonLib
{
    public static class Logger
    {
        private static readonly NLog.Logger NLogLogger = LogManager.GetLogger("Petti");

        public static void Init(Assembly assembly, string resourceName)
        {
            using Stream stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new FileNotFoundException("Embedded NLog configuration not found.", resourceName);
            using StreamReader reader = new StreamReader(stream);
            LogManager.Configuration = XmlLoggingConfiguration.CreateFromXmlString(reader.ReadToEnd());
        }

        public static void LogInfo(string message)
        {
            NLogLogger.Info(message);
        }

        public static void LogError(string message)
        {
            NLogLogger.Error(message);
        }
    }
}
