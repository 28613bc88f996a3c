/*
 * Tests the GraphQL helpers against a local endpoint that records each request's Authorization
 * header and JSON body and answers with a settable status, body and delay. The tests cover query
 * and mutation payloads and tokens, reading errors and loose fields, which failures are rethrown
 * and logged to Crashes, and the enum converter. Each test owns a fresh endpoint on a free port
 * and starts with Crashes.Errors cleared.
 */
using System.Net;
using System.Text;
using CALDATO.Xamarin.Common.StandIns;
using CALDATO.Xamarin.Common.Utils;
using GraphQL;
using GraphQL.Client.Http;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALDATO.Xamarin.Common.Tests;

/// <summary>
/// PendingReview checks constant-case splitting at each capital; Approved checks a single word.
/// </summary>
public enum ReviewState { PendingReview, Approved }

/// <summary>
/// Read | Write makes 3, a value with no single name, which the converter writes as a number.
/// </summary>
[Flags]
public enum Access { Read = 1, Write = 2 }

public class UserData
{
    public User User { get; set; }
}

public class User
{
    public string Name { get; set; }
}

/// <summary>A GraphQL endpoint on 127.0.0.1 that keeps each request and answers as the test says.</summary>
public sealed class GraphQLEndpoint : IDisposable
{
    private readonly HttpListener _listener = new();

    public GraphQLEndpoint()
    {
        // HttpListener prefixes must end with a slash; Url keeps that slash, so the tests post to
        // this exact path.
        Url = $"http://127.0.0.1:{WorldTimeServer.FreePort()}/graphql/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // A request with no Authorization header records null, which the mutation test
                // expects.
                Requests.Add((context.Request.Headers["Authorization"], JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd())));
                // The delay lets a test outlast the client's timeout before any answer is sent.
                await Task.Delay(Delay);
                context.Response.StatusCode = (int)Status;
                // Answer is written with whatever Status is set, so failing answers carry the same
                // body.
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(Answer));
                context.Response.Close();
            }
        });
    }

    public string Url { get; }
    public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;
    public string Answer { get; set; } = "{\"data\":{\"user\":{\"name\":\"Ada\"}}}";
    public TimeSpan Delay { get; set; }
    public List<(string Authorization, JObject Body)> Requests { get; } = new();

    public void Dispose() => _listener.Close();
}

public class GraphQLTests : IDisposable
{
    private readonly GraphQLEndpoint _endpoint = new();

    public GraphQLTests()
    {
        TestApp.Start();
        Crashes.Errors.Clear();
    }

    public void Dispose() => _endpoint.Dispose();

    [Fact]
    public async Task QueryCarriesVariablesAndTokenAndReturnsTypedData()
    {
        // Variable names are sent in camel case and enum values in constant case, as the expected
        // JSON shows.
        var response = await GraphQLUtil.SendQueryAsync<UserData>(_endpoint.Url, "query user($userName:String){user(name:$userName){name}}",
            new { UserName = "ada", State = ReviewState.PendingReview }, "token-1");
        Assert.Equal("Ada", response.Data.User.Name);
        var (authorization, body) = Assert.Single(_endpoint.Requests);
        // The token travels in the Authorization header behind a fixed scheme word.
        Assert.Equal("CALDATO-jwt token-1", authorization);
        Assert.StartsWith("query user", (string)body["query"]);
        Assert.Equal("{\"userName\":\"ada\",\"state\":\"PENDING_REVIEW\"}", body["variables"].ToString(Formatting.None));
        Assert.False(response.HasErrors());
    }

    [Fact]
    public async Task MutationWithoutTokenSendsNoAuthorization()
    {
        var response = await GraphQLUtil.SendMutationAsync<UserData>(_endpoint.Url, "mutation{rename(name:$name){name}}", new { Name = "Ada" });
        Assert.Equal("Ada", response.Data.User.Name);
        var (authorization, body) = Assert.Single(_endpoint.Requests);
        Assert.Null(authorization);
        Assert.Equal("mutation{rename(name:$name){name}}", (string)body["query"]);
        Assert.Equal("Ada", (string)body["variables"]["name"]);
    }

    [Fact]
    public async Task ErrorsAndDynamicFieldsAreRead()
    {
        _endpoint.Answer = "{\"data\":null,\"errors\":[{\"message\":\"Not allowed\",\"extensions\":{\"code\":\"FORBIDDEN\"}},{\"message\":\"Second\"}]}";
        var failed = await GraphQLUtil.SendQueryAsync<UserData>(_endpoint.Url, "query{user{name}}");
        // These errors come in a 200 answer, so no exception is thrown and, as checked below,
        // nothing is logged.
        Assert.True(failed.HasErrors());
        Assert.Equal("Not allowed", failed.FirstErrorMessage());
        Assert.Equal("FORBIDDEN", failed.FirstErrorCode());
        Assert.Equal("FORBIDDEN", failed.Errors.FirstErrorCode());
        var dict = failed.ErrorDict(_endpoint.Url);
        Assert.Equal(("Not allowed", "Second", _endpoint.Url), (dict["Errors[0].Message"], dict["Errors[1].Message"], dict["URL"]));
        // The dictionary names the method that called ErrorDict, here this test.
        Assert.Equal(nameof(ErrorsAndDynamicFieldsAreRead), dict["Calling Method"]);

        _endpoint.Answer = "{\"data\":{\"user\":{\"name\":\"Ada\"}},\"errors\":[]}";
        // An empty errors array counts as success for queries and mutations alike.
        Assert.Equal("Ada", (await GraphQLUtil.SendQueryAsync<UserData>(_endpoint.Url, "query{user{name}}")).Data.User.Name);
        Assert.Equal("Ada", (await GraphQLUtil.SendMutationAsync<UserData>(_endpoint.Url, "mutation{user{name}}")).Data.User.Name);
        Assert.Empty(Crashes.Errors);

        _endpoint.Answer = "{\"data\":{\"name\":\"Ada\",\"blank\":\"\",\"when\":\"2026-12-13T10:00:00Z\"}}";
        var response = await GraphQLUtil.SendQueryAsync<object>(_endpoint.Url, "query{name blank when}");
        // The date text comes back exactly as sent, not reparsed into another format.
        Assert.Equal("2026-12-13T10:00:00Z", response.AsString("when"));
        Assert.Equal("Ada", (string)response.DynamicOrNull("name"));
        // An empty string reads as null, the same as a missing field.
        Assert.Null(response.DynamicOrNull("blank"));
        Assert.Null(response.DynamicOrNull("missing"));
        Assert.Equal("Ada", response.AsString("name"));
        Assert.Null(response.AsString("blank"));
        Assert.Null(response.AsString("missing"));
    }

    [Fact]
    public async Task FailingAnswersAreRethrownAndLoggedAsWritten()
    {
        _endpoint.Status = HttpStatusCode.BadGateway;
        var unreachable = await Assert.ThrowsAsync<GraphQLHttpRequestException>(() => GraphQLUtil.SendQueryAsync<object>(_endpoint.Url, "query urls{envName:\"dev\"}"));
        // The status name ends the message, so a 502 answer gives BadGateway.
        Assert.EndsWith("status code BadGateway", unreachable.Message);
        _endpoint.Status = HttpStatusCode.NotFound;
        await Assert.ThrowsAsync<GraphQLHttpRequestException>(() => GraphQLUtil.SendMutationAsync<object>(_endpoint.Url, "mutation{createApiToken(claims:null)}"));
        // Neither failure above was logged, although the call below fails with the same 404 as the
        // mutation.
        Assert.Empty(Crashes.Errors);

        await Assert.ThrowsAsync<GraphQLHttpRequestException>(() => GraphQLUtil.SendQueryAsync<object>(_endpoint.Url, "query{user{name}}"));
        var (_, properties) = Assert.Single(Crashes.Errors);
        // The logged Body is the query text itself, not the JSON payload.
        Assert.Equal(("query{user{name}}", _endpoint.Url), (properties["Body"], properties["URL"]));

        _endpoint.Status = HttpStatusCode.OK;
        _endpoint.Delay = TimeSpan.FromSeconds(2);
        // A 200 ms client timeout against a 2-second delay ends in TaskCanceledException, which is
        // logged.
        await Assert.ThrowsAsync<TaskCanceledException>(() => GraphQLUtil.SendQueryAsync<object>(_endpoint.Url, "query{slow}", connectionTimeoutMilliseconds: 200));
        Assert.Equal("GraphQLUtil.SendQueryAsync " + Crashes.Errors.Last().Exception.Message, Crashes.Errors.Last().Properties["Message"]);

        _endpoint.Dispose();
        // With the listener closed, the connection fails with an HttpRequestException, which is
        // logged too.
        await Assert.ThrowsAsync<HttpRequestException>(() => GraphQLUtil.SendMutationAsync<object>(_endpoint.Url, "mutation{x}"));
        Assert.IsType<HttpRequestException>(Crashes.Errors.Last().Exception);
        // Three errors in all: the 404 query, the timeout and the closed endpoint.
        Assert.Equal(3, Crashes.Errors.Count);
    }

    [Fact]
    public void EnumConverterWritesConstantCaseOrNumbers()
    {
        var settings = new JsonSerializerSettings { Converters = { new GraphQLEnumConverter() } };
        // Named values go out in constant case and the combined value 3 as a number.
        Assert.Equal("[\"APPROVED\",\"WRITE\",3]", JsonConvert.SerializeObject(new object[] { ReviewState.Approved, Access.Write, Access.Read | Access.Write }, settings));
        settings.Converters[0] = new GraphQLEnumConverter { AllowIntegerValues = false };
        // Refusing integer values turns that unnamed combination into a serialization error.
        Assert.Throws<JsonSerializationException>(() => JsonConvert.SerializeObject(Access.Read | Access.Write, settings));
    }
}
