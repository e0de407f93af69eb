/*
 * Postal address with coordinates, bound from JSON by property name; a JSON null for latitude or
 * longitude makes Json.NET throw, as both are non-nullable doubles.
 */
namespace QuabeVan.Models
{
    public class Address
    {
        public string id { get; set; }
        public string address1 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string postalcode { get; set; }
        public string countrycode { get; set; }
        public string stateName { get; set; }
        public string countryName { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
}
