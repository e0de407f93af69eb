/*
 * Bundles a server address string with a credential cache instance.
 */
namespace QuabeVan
{
    public class PelralinSettings
    {
        public string ApiServerUri { get; set; }
        public PelralinCredentialCache PelralinCredentialCache { get; set; }
    }
}
