using System;
using System.IO;
using QuabeVan.Logging;
using QuabeVan.Models;
using QuabeVan.Utilities;
using Xunit;

namespace BackEnd.Tests
{
    [Collection(nameof(StandIn))]
    public class ConfigurationAndLoggingTests
    {
        private readonly StandIn _standIn;

        public ConfigurationAndLoggingTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void KeysMatchWhateverTheirCase()
        {
            // The key is given in upper case while app.config holds it as baseUrl; an unknown key
            // yields null instead of throwing.
            Assert.Equal(_standIn.Server.Address, ConfigurationSettings.GetConfigSettings("BASEURL"));
            Assert.Equal("api/oem/oemId/urls", ConfigurationSettings.ApiUrls);
            Assert.Null(ConfigurationSettings.GetConfigSettings("noSuchKey"));
        }

        [Fact]
        public void LogFilePathIsRootedOrUnderTheAssemblyFolder()
        {
            var rooted = Path.Combine(Path.GetTempPath(), "quabevan-logs");
            try
            {
                StandIn.SetConfig("logFilePath", rooted);
                // A rooted folder is kept as given with one separator appended, while "Logs" is
                // resolved against the built assembly folder.
                Assert.Equal(rooted + Path.DirectorySeparatorChar, ConfigurationSettings.GetLogFilePath());

                StandIn.SetConfig("logFilePath", "Logs");
                Assert.Equal(Path.Combine(StandIn.AssemblyFolder, "Logs") + Path.DirectorySeparatorChar, ConfigurationSettings.GetLogFilePath());
            }
            finally
            {
                // Restored in finally because every test class reads the same config file.
                StandIn.SetConfig("logFilePath", "Logs");
            }
        }

        [Fact]
        public void LoggerWritesItsLineToTheLogFileAndTheService()
        {
            // A fresh GUID lets the line be found among entries left by earlier runs.
            var message = "entry " + Guid.NewGuid();
            var logInfo = new LogInfo { username = "demo", cameraId = "camera-1", message = message };

            new DefaultLogger().Error(logInfo);

            Assert.Equal(LogType.Error, logInfo.logType);
            Assert.NotNull(logInfo.dateTime);
            var line = Array.Find(File.ReadAllLines(Path.Combine(ConfigurationSettings.LogFilePath, "QuabeVan.log")), l => l.Contains(message));
            Assert.Contains("Error | demo | camera-1 | " + message, line);
            // Server logging is on, so the entry also reaches the output the fixture captures.
            Assert.Contains(message, _standIn.ServerOutput.ToString());
        }
    }
}
