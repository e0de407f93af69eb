using System;
using System.IO;
using Newtonsoft.Json;
using QuabeVan.Models;
using QuabeVan.Utilities;
using RestSharp;

namespace QuabeVan.Logging
{
    /// <summary>
    /// Writes log entries to a file in the log folder when client logging is on, and posts them to
    /// the service's log address when server logging is on. A failure to log is swallowed, so it
    /// never fails the caller.
    /// </summary>
    public class DefaultLogger
    {
        private static readonly object _fileLock = new object();

        public void Information(LogInfo logInfo)
        {
            Log(logInfo, LogType.Information);
        }

        public void Error(LogInfo logInfo)
        {
            Log(logInfo, LogType.Error);
        }

        private void Log(LogInfo logInfo, LogType logType)
        {
            logInfo.dateTime = DateTime.UtcNow.ToString("o");
            logInfo.logType = logType;
            try
            {
                if (ConfigurationSettings.IsClientLoggingEnabled)
                {
                    string folder = ConfigurationSettings.LogFilePath;
                    string line = string.Join(" | ", logInfo.dateTime, logInfo.logType, logInfo.username, logInfo.cameraId, logInfo.message, logInfo.exception) + Environment.NewLine;
                    lock (_fileLock)
                    {
                        Directory.CreateDirectory(folder);
                        File.AppendAllText(Path.Combine(folder, "QuabeVan.log"), line);
                    }
                }

                if (ConfigurationSettings.IsServerLoggingEnabled)
                {
                    var request = new RestRequest(ConfigurationSettings.ServerLogApiUrl, Method.POST);
                    request.AddParameter("application/json", JsonConvert.SerializeObject(logInfo), ParameterType.RequestBody);
                    new RestClient(ConfigurationSettings.BaseUrl).Execute(request);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
