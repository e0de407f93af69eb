/*
 * Camera record read from JSON, with its owning Organization nested inside. alertsEnabledFlag is
 * nullable, so an absent or null flag stays null, while alertTargets and activeExternalId accept
 * any JSON shape.
 */
namespace QuabeVan.Models
{
    public class CameraDetails
    {
        public string id { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        public string wanAddress { get; set; }
        public string topLevelOrgId { get; set; }
        public Organization organization { get; set; }
        public string location { get; set; }
        public string notes { get; set; }
        public string externalId { get; set; }
        public bool? alertsEnabledFlag { get; set; }
        public object alertTargets { get; set; }
        public object activeExternalId { get; set; }
        public float faceMatchThreshold { get; set; }
    }
}
