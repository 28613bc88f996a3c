/*
 * Sends GraphQL queries and mutations, each over its own HttpClient, and adds extension helpers
 * that read fields and errors from the responses. SendMutationAsync and SendQueryAsync follow the
 * same path. Each builds a client with a timeout and an optional token, waits on the
 * exclusive-operation service for a slot, and sends inside Task.Run. It prints the first error
 * message to the console when the response has errors, then returns the response. Failures are
 * logged through ILogging, with context from ExDict, and rethrown, apart from a few recognised
 * cases that are rethrown unlogged or logged as error events and answered with null. ErrorDict
 * builds a diagnostic dictionary from a response's errors and the caller's details.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using Newtonsoft.Json.Linq;
using CALDATO.Xamarin.Common.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class GraphQLUtil
    {
        /// <summary>
        /// Both services are resolved once, when the class is first used, so they must already be
        /// registered with DependencyService by then; later registrations are never picked up.
        /// </summary>
        private static readonly ILogging
            Logging = DependencyService.Get<ILogging>();

        private static readonly IExclusiveOperationService
            ExclusiveOperationService = DependencyService.Get<IExclusiveOperationService>();

        public static async Task<GraphQLResponse<T>> SendMutationAsync<T>(string url, string command, object variables = null,
            string bearerToken = null, int connectionTimeoutMilliseconds = 100_000, CancellationToken cancellationToken = default)
        {
            // Started inside the try so the elapsed time handed to ExDict in every catch covers
            // client setup as well as the request.
            var stopwatch = new Stopwatch();

            try
            {
                stopwatch.Start();

                // The int milliseconds are multiplied as a long against TicksPerMillisecond, so
                // the default 100_000 becomes 1,000,000,000 ticks, that is 100 seconds. A value of
                // zero or less yields a timeout HttpClient rejects, which ends in the general
                // catch.
                using var httpClient = new HttpClient()
                    {Timeout = new TimeSpan(connectionTimeoutMilliseconds * TimeSpan.TicksPerMillisecond)};

                // The custom "CALDATO-jwt" scheme is sent instead of "Bearer". A null or empty
                // token sends no Authorization header at all.
                if (!string.IsNullOrEmpty(bearerToken))
                    httpClient.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("CALDATO-jwt", bearerToken);

                // Disposed together with httpClient at the end of the try, so no connection is
                // reused between calls.
                using var graphQlClient = httpClient.AsGraphQLClient(new GraphQLHttpClientOptions {EndPoint = new Uri(url)});

                var req = new GraphQLRequest {Query = command, Variables = variables};

                GraphQLResponse<T> response = null;

                // The send waits for ConcurrentOperationAsync first. If cancellationToken is
                // already cancelled, Task.Run cancels before the lambda starts, and the resulting
                // exception reaches the general catch.
                await Task.Run(async () =>
                {
                    var releaser = await ExclusiveOperationService.ConcurrentOperationAsync();

                    // The releaser is disposed as soon as the send finishes or throws, so the slot
                    // is given back on failure too.
                    using (releaser)
                    {
                        response = await graphQlClient.SendMutationAsync<T>(req, cancellationToken);
                    }
                }, cancellationToken);

                // A response with GraphQL errors is still returned, not thrown; callers must check
                // it themselves, for example with FirstErrorCode.
                if (response.HasErrors())
                    Console.Write("Mutation Error: " + GraphQLUtil.FirstErrorMessage(response));

                return response;
            }
            catch (GraphQLHttpRequestException e)
            {
                // this happens when a hopeful fetch happens before we have a valid JWT token
                if (command.StartsWith("mutation{createApiToken(claims:null)}") &&
                    (e.Message.EndsWith("status code BadGateway") ||
                     e.Message.EndsWith("status code NotFound")))
                    throw;

                Logging.LogException(e, message: $"GraphQLUtil.SendMutationAsync {e.Message}",
                    dict: e.ExDict(url, command, stopwatch));

                throw;
            }
            catch (HttpRequestException e)
            {
                // when response comes from Cloudflare?
                if (e.Message.Contains("An error occurred while sending the request.") &&
                    e.InnerException != null && e.InnerException.Message.Contains(
                        "The server returned an invalid or unrecognized response."))
                    Logging.LogEvent(AppLogLevel.Error, message: $"GraphQLUtil.SendMutationAsync {e.Message}",
                        dict: e.ExDict(url, command, stopwatch));
                else
                {
                    Logging.LogException(e, message: $"GraphQLUtil.SendMutationAsync {e.Message}",
                        dict: e.ExDict(url, command, stopwatch));

                    throw;
                }
            }
            catch (IOException e)
            {
                // when response comes from Cloudflare?
                if (e.Message.Contains("The server returned an invalid or unrecognized response."))
                    Logging.LogEvent(AppLogLevel.Error, message: $"GraphQLUtil.SendMutationAsync {e.Message}",
                        dict: e.ExDict(url, command, stopwatch));
                else
                {
                    Logging.LogException(e, message: $"GraphQLUtil.SendMutationAsync {e.Message}",
                        dict: e.ExDict(url, command, stopwatch));

                    throw;
                }
            }
            catch (Exception ex)
            {
                // Only unexpected exception types are logged with toString: true.
                Logging.LogException(ex, message: $"GraphQLUtil.SendMutationAsync {ex.Message}",
                    dict: ex.ExDict(url, command, stopwatch), toString: true);

                throw;
            }

            // Reached only through the two swallowed branches above, so callers must handle a null
            // response as well as a response with errors.
            return null;
        }

        /// <summary>
        /// Same flow, timeout and error handling as SendMutationAsync, differing in the request it
        /// sends and the query prefix that skips logging.
        /// </summary>
        public static async Task<GraphQLResponse<T>> SendQueryAsync<T>(string url, string query, 
            object variables = null, string bearerToken = null, int connectionTimeoutMilliseconds = 100_000,
            CancellationToken cancellationToken = default)
        {
            var stopwatch = new Stopwatch();

            try
            {
                stopwatch.Start();

                using var httpClient = new HttpClient()
                    {Timeout = new TimeSpan(connectionTimeoutMilliseconds * TimeSpan.TicksPerMillisecond)};

                if (!string.IsNullOrEmpty(bearerToken))
                    httpClient.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("CALDATO-jwt", bearerToken);

                using var graphQlClient = httpClient.AsGraphQLClient(new GraphQLHttpClientOptions {EndPoint = new Uri(url)});

                var req = new GraphQLRequest {Query = query, Variables = variables};

                GraphQLResponse<T> response = null;

                await Task.Run(async () =>
                {
                    var releaser = await ExclusiveOperationService.ConcurrentOperationAsync();

                    using (releaser)
                    {
                        response = await graphQlClient.SendQueryAsync<T>(req, cancellationToken);
                    }
                }, cancellationToken);

                if (response.HasErrors())
                    Console.Write("Query Error: " + GraphQLUtil.FirstErrorMessage(response));

                return response;
            }
            catch (GraphQLHttpRequestException e)
            {
                // called a gql domain thats not reachable yet
                if (query.StartsWith("query urls{envName:") && (e.Message.EndsWith("status code BadGateway") ||
                                                                e.Message.EndsWith("status code NotFound")))
                    throw;

                Logging.LogException(e, message: $"GraphQLUtil.SendQueryAsync {e.Message}",
                    dict: e.ExDict(url, query, stopwatch));

                throw;
            }
            catch (HttpRequestException e)
            {
                // when response comes from Cloudflare?
                if (e.Message.Contains("An error occurred while sending the request.") &&
                    e.InnerException != null && e.InnerException.Message.Contains(
                        "The server returned an invalid or unrecognized response."))
                    Logging.LogEvent(AppLogLevel.Error, message: $"GraphQLUtil.SendQueryAsync {e.Message}",
                        dict: e.ExDict(url, query, stopwatch));
                else
                {
                    Logging.LogException(e, message: $"GraphQLUtil.SendQueryAsync {e.Message}",
                        dict: e.ExDict(url, query, stopwatch));

                    throw;
                }
            }
            catch (IOException e)
            {
                // when response comes from Cloudflare?
                if (e.Message.Contains("The server returned an invalid or unrecognized response."))
                    Logging.LogEvent(AppLogLevel.Error, message: $"GraphQLUtil.SendQueryAsync {e.Message}",
                        dict: e.ExDict(url, query, stopwatch));
                else
                {
                    Logging.LogException(e, message: $"GraphQLUtil.SendQueryAsync {e.Message}",
                        dict: e.ExDict(url, query, stopwatch));

                    throw;
                }
            }
            catch (Exception ex)
            {
                // Positional arguments here: the second one is toString, set to true as in the
                // mutation path.
                Logging.LogException(ex, true, $"GraphQLUtil.SendQueryAsync {ex.Message}",
                    ex.ExDict(url, query, stopwatch));

                throw;
            }

            return null;
        }

        /// <summary>
        /// Reads one top-level field from Data through dynamic indexing. A JValue whose text is
        /// empty is turned into null, and any other token, such as an object or array, is returned
        /// as it is.
        /// </summary>
        public static dynamic DynamicOrNull(this GraphQLResponse<object> response, string fieldName)
        {
            dynamic result = ((dynamic) response.Data)[fieldName];

            if (result is JValue && (result.ToString() == String.Empty))
                return null;

            return result;
        }

        /// <summary>
        /// Applies the same empty-value rule as DynamicOrNull, then converts the token to string
        /// through a dynamic cast.
        /// </summary>
        public static string AsString(this GraphQLResponse<object> response, string fieldName)
        {
            dynamic result = ((dynamic) response.Data)[fieldName];

            if (result is JValue && (result.ToString() == String.Empty))
                return null;

            return (string) result;
        }

        /// <summary>
        /// A null Errors gives null, but an empty Errors array throws on index 0. A missing
        /// Extensions or a missing "code" key also gives null.
        /// </summary>
        public static string FirstErrorCode<T>(this GraphQLResponse<T> response) =>
            (string) response.Errors?[0].Extensions?["code"];

        /// <summary>
        /// The array itself is not null-checked and must hold at least one element.
        /// </summary>
        public static string FirstErrorCode(this GraphQLError[] errors) => (string) errors[0].Extensions?["code"];

        public static string FirstErrorMessage(this IGraphQLResponse response) => response.Errors?[0].Message;

        /// <summary>
        /// The last three parameters are filled in at the call site by the caller-info attributes,
        /// so callers normally leave them out.
        /// </summary>
        public static Dictionary<string, string> ErrorDict(this IGraphQLResponse response,
            string url = null, string body = null, Stopwatch stopwatch = null, 
            [System.Runtime.CompilerServices.CallerMemberName] string callingMethod = "",
            [System.Runtime.CompilerServices.CallerFilePath] string callingFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // The timestamp uses the "o" round-trip format in UTC, and the version entries come
            // from Xamarin.Essentials VersionTracking.
            var dict = new Dictionary<string, string>
            {
                {"Timestamp", DateTime.UtcNow.ToString("o")},
                {"App Version", VersionTracking.CurrentVersion + " (build " + VersionTracking.CurrentBuild + ")"},
                {"Previous Version", VersionTracking.PreviousVersion + " (build " + VersionTracking.PreviousBuild + ")"},
                {
                    "First Time On",
                    $"Version:{VersionTracking.IsFirstLaunchForCurrentVersion }, Build:{VersionTracking.IsFirstLaunchForCurrentBuild}"
                }
            };

            // Each error gets its own key, such as "Errors[0].Message" and "Errors[1].Message", so
            // two errors give two entries.
            if (response.Errors != null)
                for (var i = 0; i < response.Errors.Length; i++)
                    dict.TryAdd($"Errors[{i}].Message", response.Errors[i].Message);

            // Optional entries are added only when supplied. TryAdd never overwrites a key already
            // in the dictionary, and an empty callingMethod or callingFilePath, or a lineNumber of
            // 0, is treated as not supplied.
            if (url != null) dict.TryAdd("URL", url);
            if (body != null) dict.TryAdd("Body", body);
            if (stopwatch != null) dict.TryAdd("Elapsed Time", $"{stopwatch.ElapsedMilliseconds}ms");
            if (callingMethod != string.Empty) dict.TryAdd("Calling Method", callingMethod);
            if (callingFilePath != string.Empty) dict.TryAdd("Calling File", callingFilePath);
            if (lineNumber != 0) dict.TryAdd("Calling Line Number", lineNumber.ToString());

            return dict;
        }
    }
}
