/*
 * Extends the GraphQL HTTP request so each outgoing message carries an Authorization header. The
 * default value is Basic credentials: the GraphQLUsername and GraphQLPassword app settings joined
 * by a colon, UTF-8 encoded, then Base64 encoded.
 */
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace MUDLibrary.GraphQL
{
    public class GraphQLHttpRequestWithHeadersSupport : GraphQLHttpRequest
    {
        public AuthenticationHeaderValue Authentication { get; set; } = new AuthenticationHeaderValue(
            "Basic",
            Convert.ToBase64String(
                Encoding.UTF8.GetBytes(
                    $"{ConfigurationManager.AppSettings["GraphQLUsername"]}:{ConfigurationManager.AppSettings["GraphQLPassword"]}"
                )
            )
        );

        public override HttpRequestMessage ToHttpRequestMessage(GraphQLHttpClientOptions options, IGraphQLJsonSerializer serializer)
        {
            var request = base.ToHttpRequestMessage(options, serializer);
            // This replaces any Authorization header the base request built, and uses whatever
            // value Authentication holds at send time.
            request.Headers.Authorization = Authentication;
            return request;
        }
    }
}
