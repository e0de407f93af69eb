/*
 * Sort state of a paged result: its Order keys in sequence.
 */
namespace QuabeVan.Models
{
    public class PageSort
    {
        public Order[] orderList { get; set; }
    }
}
