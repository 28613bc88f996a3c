/*
 * Builds GraphQL HTTP clients over an existing HttpClient with one shared set of Newtonsoft
 * settings, and tests responses for errors.
 */
using GraphQL;
using GraphQL.Client.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class GraphQLExtensions
    {
        /// <summary>
        /// Every client built here shares these settings: camelCase property names, date-like
        /// strings left as strings when read, and enums written by GraphQLEnumConverter.
        /// </summary>
        private readonly static JsonSerializerSettings _variablesSerializerSettings = new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented,
            DateParseHandling = DateParseHandling.None,
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = new List<JsonConverter>()
            {
                new GraphQLEnumConverter()
            }
        };

        public static GraphQLHttpClient AsGraphQLClient(this System.Net.Http.HttpClient httpClient, GraphQLHttpClientOptions graphQLHttpClientOptions) 
            => new GraphQLHttpClient(graphQLHttpClientOptions, new GraphQL.Client.Serializer.Newtonsoft.NewtonsoftJsonSerializer(_variablesSerializerSettings), httpClient);

        /// <summary>
        /// A null or empty Errors array counts as no errors.
        /// </summary>
        public static bool HasErrors(this IGraphQLResponse response) => response.Errors != null && response.Errors.Length > 0;
    }
}
