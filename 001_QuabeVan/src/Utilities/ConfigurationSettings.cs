/*
 * Reads settings from the app.config file beside the executing assembly by loading it as plain XML
 * and matching add elements by their key attribute. Every call reloads and rescans the file, so
 * edits take effect on the next read, and a missing or malformed file throws from that read. The
 * two logging flags are read differently: static initializers fetch them once when the class is
 * first used, so a load failure then surfaces as TypeInitializationException on any member.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml;

namespace QuabeVan.Utilities
{
    public static class ConfigurationSettings
    {
        /// <summary>
        /// CodeBase is a file: URI; its local path gives the assembly folder on Windows and under Mono.
        /// </summary>
        static string assemblyFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        static string configSettingsFilePath = Path.Combine(assemblyFolder, "app.config");
        static string _isClientLoggingEnabled = GetConfigSettings("clientLogging");
        static string _isServerLoggingEnabled = GetConfigSettings("serverLogging");

        public static string GetConfigSettings(string name)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configSettingsFilePath);
                // Keys match case-insensitively and the first match in document order wins,
                // anywhere in the file; no match returns null, and a matching element without a
                // value attribute throws NullReferenceException.
                var nodes = xmlDoc.SelectNodes("//add[@key]");
                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes["key"].Value.ToLower() == name.ToLower())
                    {
                        return node.Attributes["value"].Value;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        public static string GetLogFilePath()
        {
            string logFilePath = "";
            try
            {
                string logValue = GetConfigSettings("logFilePath");
                if (!string.IsNullOrEmpty(logValue))
                {
                    // A rooted path gets a trailing separator; a relative one is resolved against
                    // the assembly folder, so logs becomes that folder's logs subfolder with a
                    // separator appended.
                    if (Path.IsPathRooted(logValue))
                        logFilePath = logValue + Path.DirectorySeparatorChar;
                    else
                    {
                        logFilePath = Path.Combine(assemblyFolder, logValue) + Path.DirectorySeparatorChar;
                    }
                }
                else if(!string.IsNullOrEmpty(_isClientLoggingEnabled) && Convert.ToBoolean(_isClientLoggingEnabled))
                {
                    // Used only when logFilePath is unset and clientLogging reads true; this form
                    // has no trailing separator, and when neither applies the result is an empty
                    // string.
                    logFilePath = Path.Combine(assemblyFolder, "Logs");
                }
            }
            catch (Exception)
            {
                throw;
            }
            return logFilePath;
        }

        public static string OEMID
        {
            get
            {
                return GetConfigSettings("oemId");
            }
        }
        public static string BaseUrl
        {
            get
            {
                return GetConfigSettings("baseUrl");
            }
        }
        public static string Authenticate
        {
            get
            {
                return GetConfigSettings("authenticate");
            }
        }
        public static string ApiKey
        {
            get
            {
                return GetConfigSettings("apiKey");
            }
        }
        public static string Upload
        {
            get
            {
                return GetConfigSettings("upload");
            }
        }
        public static string ApiUrls
        {
            get
            {
                return GetConfigSettings("apiUrls");
            }
        }
        public static string ServerLogApiUrl
        {
            get
            {
                return GetConfigSettings("serverLog");
            }
        }
        public static string LogFilePath
        {
            get
            {
                return GetLogFilePath();
            }
        }
        public static bool IsClientLoggingEnabled
        {
            get
            {
                // A missing key reads as false; any other text goes through Convert.ToBoolean,
                // which accepts true or false in any letter case, so an empty or other value
                // throws FormatException.
                if (_isClientLoggingEnabled == null)
                    return false;
                else
                    return Convert.ToBoolean(_isClientLoggingEnabled);
            }
        }
        public static bool IsServerLoggingEnabled
        {
            get
            {
                if (_isServerLoggingEnabled == null)
                    return false;
                else
                    return Convert.ToBoolean(_isServerLoggingEnabled);
            }
        }
    }
}
