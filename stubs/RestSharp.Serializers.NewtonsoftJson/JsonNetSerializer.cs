// Stand-in for the RestSharp.Serializers.NewtonsoftJson package for RestSharp 106 (not served here):
// request bodies are written and responses read with Json.NET. Written from its callers.
using Newtonsoft.Json;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public class JsonNetSerializer : IRestSerializer
    {
        private readonly JsonSerializerSettings _settings;

        public JsonNetSerializer(JsonSerializerSettings settings = null)
        {
            _settings = settings ?? new JsonSerializerSettings();
        }

        public string ContentType { get; set; } = "application/json";
        public string[] SupportedContentTypes { get; } = { "application/json", "text/json", "text/x-json", "text/javascript", "*+json" };
        public DataFormat DataFormat => DataFormat.Json;

        public string Serialize(object obj) => JsonConvert.SerializeObject(obj, _settings);

        public string Serialize(Parameter parameter) => Serialize(parameter.Value);

        public T Deserialize<T>(IRestResponse response) => JsonConvert.DeserializeObject<T>(response.Content, _settings);
    }

    public static class RestClientExtensions
    {
        public static IRestClient UseNewtonsoftJson(this IRestClient client, JsonSerializerSettings settings = null)
            => client.UseSerializer(() => new JsonNetSerializer(settings));
    }
}
