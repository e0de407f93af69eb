/*
 * Upload reply read by UploadPhoto: a redirect link and message.
 */
namespace QuabeVan.Models
{
    public class RedirectResponse
    {
        public string RedirectUrl { get; set; }
        public string Message { get; set; }
    }
}
