using System.IO;
using System.Xml;

namespace Api
{
    /// <summary>
    /// The log level of each component, kept in the root logger of its log4net.config under the
    /// install folder (&lt;InstallPath&gt;\&lt;component&gt;\log4net.config).
    /// </summary>
    internal static class LogConfiguration
    {
        private static string GetConfigFilePath(string component)
        {
            return Path.Combine(Product.InstallPath, component, "log4net.config");
        }

        /// <summary>
        /// The level, or null when the component has no log configuration.
        /// </summary>
        internal static string GetLogLevel(string component)
        {
            var path = GetConfigFilePath(component);
            if (!File.Exists(path))
                return null;
            var document = new XmlDocument();
            document.Load(path);
            return (document.SelectSingleNode("/log4net/root/level/@value") ?? document.SelectSingleNode("/configuration/log4net/root/level/@value"))?.Value;
        }

        internal static void SetLogLevel(string component, string level)
        {
            var path = GetConfigFilePath(component);
            var document = new XmlDocument();
            document.Load(path);
            var root = document.SelectSingleNode("/log4net/root") ?? document.SelectSingleNode("/configuration/log4net/root");
            var levelElement = (XmlElement)root.SelectSingleNode("level") ?? (XmlElement)root.PrependChild(document.CreateElement("level"));
            levelElement.SetAttribute("value", level);
            document.Save(path);
        }
    }
}
