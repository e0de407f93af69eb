/*
 * Entry passed to the logger: user, camera, message, optional exception and level; dateTime is
 * kept as text.
 */
using System;

namespace QuabeVan.Models
{
    public class LogInfo
    {
        public string username { get; set; }
        public string cameraId { get; set; }
        public string dateTime { get; set; }
        public string message { get; set; }
        public Exception exception { get; set; }
        public LogType logType { get; set; }
    }
}
