/*
 * What the user may do within an Organization, as boolean flags from JSON.
 */
namespace QuabeVan.Models
{
    public class Privilege
    {
        public bool canAdminister { get; set; }
        public bool canCreate { get; set; }
        public bool canView { get; set; }
        public bool canAdministerTips { get; set; }
    }
}
