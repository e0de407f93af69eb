/*
 * Connects RestSharp to Json.NET: outgoing objects are serialized and JSON replies deserialized
 * with JsonConvert's default settings. ContentType always reports application/json, and its setter
 * discards whatever is assigned.
 */
using Newtonsoft.Json;
using RestSharp.Deserializers;
using RestSharp.Serializers;
using IDeserializer = RestSharp.Deserializers.IDeserializer;
using ISerializer = RestSharp.Serializers.ISerializer;

namespace QuabeVan
{
    class CustomJsonSerializer : ISerializer, IDeserializer
    {
        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public string ContentType
        {
            get { return "application/json"; }
            set { }
        }

        public T Deserialize<T>(RestSharp.IRestResponse response)
        {
            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }
}
