/*
 * Session links handed out by the service and fetched by the client's GetApiUrls. ToString writes
 * one "Name: value" line per property in a fixed order; a null link prints an empty value, and
 * Message, typed object, prints via its own ToString.
 */
using System.Text;

namespace QuabeVan.Models
{
    public class SessionUrls
    {
        public string RegisterUrl { get; set; }
        public string LoginUrl { get; set; }
        public string LandingUrl { get; set; }
        public string AsiHomeUrl { get; set; }
        public string OdsiHomeUrl { get; set; }
        public object Message { get; set; }

        public override string ToString()
        {
            StringBuilder message = new StringBuilder();

            message.AppendLine("RegisterUrl: " + RegisterUrl);
            message.AppendLine("LoginUrl: " + LoginUrl);
            message.AppendLine("LandingUrl: " + LandingUrl);
            message.AppendLine("AsiHomeUrl: " + AsiHomeUrl);
            message.AppendLine("OdsiHomeUrl: " + OdsiHomeUrl);
            message.AppendLine($"Message: {Message}");

            return message.ToString();
        }
    }
}
