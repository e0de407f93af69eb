/*
 * Login reply; only the bearer token is read and kept.
 */
namespace QuabeVan.Models
{
    class TokenResponse
    {
        public string Token { get; set; }
    }
}
