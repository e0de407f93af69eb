/*
 * Provides the staging and production base URLs as compile-time string constants for callers to
 * choose between.
 */
namespace QuabeVan
{
    public static class PelralinServerUrl
    {
        public const string Staging = "https://client-staging.service.example";
        public const string Production = "https://www.service.example";
    }
}
