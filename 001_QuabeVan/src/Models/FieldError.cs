/*
 * One validation failure for a single field, listed under ErrorResponse.FieldErrors.
 */
namespace QuabeVan.Models
{
    public class FieldError
    {
        public string ObjectName { get; set; }
        public string Field { get; set; }

        public string Violation { get; set; }
        public string Message { get; set; }
    }
}
