/*
 * One sort key: the property sorted on and its direction code.
 */
namespace QuabeVan.Models
{
    public class Order
    {
        public string propertyName { get; set; }
        public string directionCode { get; set; }
    }
}
