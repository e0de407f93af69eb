/*
 * Reply carrying the API key that Login keeps for later requests.
 */
namespace QuabeVan.Models
{
    class ApiKeyResponse
    {
        public string ApiKey { get; set; }
    }
}
