/*
 * UploadPhoto's result; Successful holds exactly when Message is null or whitespace.
 */
namespace QuabeVan.Models
{
    public class UploadPhotoResponse
    {
        public string RedirectUrl { get; set; }
        public string Message { get; set; }
        public bool Successful { get { return string.IsNullOrWhiteSpace(Message); } }
    }
}
