// Stand-in for GraphQL.Client (with .Http, .Abstractions and .Serializer.Newtonsoft), which the
// registry does not serve. It does the real work: it POSTs {"query", "variables"} as JSON with the
// HttpClient it is given and reads the answer's data and errors with Newtonsoft.Json, through the
// serializer settings it is given.
using System.Net;
using System.Net.Http;
using System.Text;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphQL
{
    /// <summary>
    /// Only query and variables are sent; the library's request also carries operationName and
    /// extensions.
    /// </summary>
    public class GraphQLRequest
    {
        [JsonProperty("query")]
        public string Query { get; set; }

        [JsonProperty("variables")]
        public object Variables { get; set; }
    }

    /// <summary>
    /// Only message and extensions are read from each error; the library's error also carries
    /// locations and path.
    /// </summary>
    public class GraphQLError
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("extensions")]
        public Dictionary<string, object> Extensions { get; set; }
    }

    public interface IGraphQLResponse
    {
        GraphQLError[] Errors { get; }
    }

    /// <summary>
    /// Only data and errors are kept; the library's response also carries extensions.
    /// </summary>
    public class GraphQLResponse<T> : IGraphQLResponse
    {
        public T Data { get; set; }
        public GraphQLError[] Errors { get; set; }
    }
}

namespace GraphQL.Client.Abstractions
{
    public interface IGraphQLClient
    {
        Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default);
        Task<GraphQLResponse<T>> SendMutationAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default);
    }
}

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer
    {
        public NewtonsoftJsonSerializer(JsonSerializerSettings jsonSerializerSettings)
        {
            JsonSerializerSettings = jsonSerializerSettings;
        }

        public JsonSerializerSettings JsonSerializerSettings { get; }
    }
}

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClientOptions
    {
        public Uri EndPoint { get; set; }
    }

    public class GraphQLHttpRequestException : Exception
    {
        public GraphQLHttpRequestException(HttpStatusCode statusCode)
            : base($"The HTTP request failed with status code {statusCode}")
        {
        }
    }

    public class GraphQLHttpClient : IGraphQLClient, IDisposable
    {
        private readonly GraphQLHttpClientOptions _options;
        private readonly NewtonsoftJsonSerializer _serializer;
        private readonly HttpClient _httpClient;

        public GraphQLHttpClient(GraphQLHttpClientOptions options, NewtonsoftJsonSerializer serializer, HttpClient httpClient)
        {
            _options = options;
            _serializer = serializer;
            _httpClient = httpClient;
        }

        public Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default)
            => SendAsync<T>(request, cancellationToken);

        public Task<GraphQLResponse<T>> SendMutationAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default)
            => SendAsync<T>(request, cancellationToken);

        private async Task<GraphQLResponse<T>> SendAsync<T>(GraphQLRequest request, CancellationToken cancellationToken)
        {
            var body = JsonConvert.SerializeObject(request, _serializer.JsonSerializerSettings);
            using var content = new StringContent(body, Encoding.UTF8, "application/json");
            using var response = await _httpClient.PostAsync(_options.EndPoint, content, cancellationToken);
            if (!response.IsSuccessStatusCode)
                throw new GraphQLHttpRequestException(response.StatusCode);
            var text = await response.Content.ReadAsStringAsync();
            var serializer = JsonSerializer.Create(_serializer.JsonSerializerSettings);
            var answer = serializer.Deserialize<JObject>(new JsonTextReader(new StringReader(text)));
            return new GraphQLResponse<T>
            {
                Data = answer["data"] is JToken data && data.Type != JTokenType.Null ? data.ToObject<T>(serializer) : default,
                Errors = answer["errors"]?.ToObject<GraphQLError[]>(serializer)
            };
        }

        public void Dispose()
        {
        }
    }
}
