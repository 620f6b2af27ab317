// Stand-in for the GraphQL.Client and GraphQL.Client.Serializer.Newtonsoft packages, which the registry
// does not serve: the client side of GraphQL over HTTP, with only the members MUDLibrary calls.
using GraphQL.Client.Abstractions;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GraphQL.Client.Abstractions
{
    /// <summary>
    /// Only Data is carried here, so GraphQL errors in a reply are dropped, whereas the library's
    /// response also exposes Errors and Extensions.
    /// </summary>
    public class GraphQLResponse<T>
    {
        public T Data { get; set; }
    }

    public interface IGraphQLClient
    {
        Task<GraphQLResponse<T>> SendQueryAsync<T>(Http.GraphQLHttpRequest request);
    }

    public interface IGraphQLJsonSerializer
    {
        string SerializeToString(object value);

        T Deserialize<T>(string json);
    }
}

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClientOptions
    {
        public Uri EndPoint { get; set; }
    }

    public class GraphQLHttpRequest
    {
        public string Query { get; set; }

        public object Variables { get; set; }

        public virtual HttpRequestMessage ToHttpRequestMessage(GraphQLHttpClientOptions options, IGraphQLJsonSerializer serializer)
        {
            var body = serializer.SerializeToString(new { query = Query, variables = Variables });
            return new HttpRequestMessage(HttpMethod.Post, options.EndPoint)
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
        }
    }

    public class GraphQLHttpClient : IGraphQLClient
    {
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly IGraphQLJsonSerializer _serializer;
        private readonly GraphQLHttpClientOptions _options;

        public GraphQLHttpClient(string endPoint, IGraphQLJsonSerializer serializer)
        {
            _options = new GraphQLHttpClientOptions { EndPoint = new Uri(endPoint) };
            _serializer = serializer;
        }

        public async Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLHttpRequest request)
        {
            using (var message = request.ToHttpRequestMessage(_options, _serializer))
            using (var response = await _httpClient.SendAsync(message).ConfigureAwait(false))
            {
                // A non-success status throws HttpRequestException here, whereas the library
                // throws its own GraphQLHttpRequestException.
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return _serializer.Deserialize<GraphQLResponse<T>>(json);
            }
        }
    }
}

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer : IGraphQLJsonSerializer
    {
        private readonly JsonSerializerSettings _settings;

        public NewtonsoftJsonSerializer(JsonSerializerSettings settings)
        {
            _settings = settings;
        }

        public string SerializeToString(object value)
        {
            return JsonConvert.SerializeObject(value, _settings);
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }
    }
}
