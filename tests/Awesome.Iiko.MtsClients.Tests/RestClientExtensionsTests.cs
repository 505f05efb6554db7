using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Awesome.Iiko.MtsClients.Clients;
using Awesome.Iiko.MtsClients.Extensions;
using Awesome.Iiko.MtsClients.ResponceContent;
using LazyCache;
using RestSharp;
using Serilog;
using Xunit;

namespace Awesome.Iiko.MtsClients.Tests
{
    [Collection("StandIn")]
    public sealed class RestClientExtensionsTests
    {
        private readonly StandInFixture _standIn;
        private readonly MemorySink _sink = new MemorySink();
        private readonly ILogger _logger;

        public RestClientExtensionsTests(StandInFixture standIn)
        {
            _standIn = standIn;
            _logger = new LoggerConfiguration().WriteTo.Sink(_sink).CreateLogger();
        }

        private static RestClient ClosedPortClient()
        {
            // Binding to port 0 lets the system pick a free port, and once the listener stops
            // nothing listens there, so requests to it fail to connect unless another program
            // takes the port in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new RestClient($"http://127.0.0.1:{port}");
        }

        /// <summary>The token request as TokenClient builds it.</summary>
        private RestRequest TokenRequest() => new RestRequest("token", Method.Post)
            .AddHeader("Authorization", $"Basic {_standIn.Settings.AuthorizationToken}")
            .AddParameter("grant_type", "client_credentials");

        private RestClient TokenRestClient() => new TokenClient(_standIn.Config())._restClient;

        [Fact]
        public void Execute_ReturnsErrorResponseForTransportError_AndMasksCredentialsInItsLog()
        {
            // A refused connection is expected to come back as a response with ErrorException set
            // and status code 0, not as a thrown exception.
            var failed = ClosedPortClient().Execute(new RestRequest("token"), _logger);
            Assert.NotNull(failed.ErrorException);
            Assert.Equal(0, (int)failed.StatusCode);

            _sink.Events.Clear();
            var response = TokenRestClient().Execute<GetTokenResponceContent>(TokenRequest(), _logger);

            Assert.NotNull(response.Data.AccessToken);
            // Exactly one event is logged for the token call, and its text must show credentials
            // as "***", with neither the Basic token sent nor the access token received in it.
            var logged = _sink.Events.Single().RenderMessage();
            Assert.Contains("\"***\"", logged);
            Assert.DoesNotContain(_standIn.Settings.AuthorizationToken, logged);
            Assert.DoesNotContain(response.Data.AccessToken, logged);
        }

        [Fact]
        public void SafeExecute_RetriesTransportErrors_AndReturnsSuccessAtOnce()
        {
            var client = ClosedPortClient();
            var responses = new RestResponse[]
            {
                client.SafeExecute(new RestRequest("token"), _logger, retryCount: 2, sleepSeconds: 0),
                client.SafeExecute<GetTokenResponceContent>(new RestRequest("token"), _logger, retryCount: 2, sleepSeconds: 0)
            };
            Assert.All(responses, response => Assert.NotNull(response.ErrorException));
            Assert.Equal(4, _sink.Events.Count(e => e.MessageTemplate.Text.StartsWith("Request failed.")));
            Assert.Equal(6, _sink.Events.Count(e => e.Level == Serilog.Events.LogEventLevel.Error));

            _sink.Events.Clear();
            var success = TokenRestClient().SafeExecute<GetTokenResponceContent>(TokenRequest(), _logger, retryCount: 2, sleepSeconds: 0);
            Assert.True(success.IsSuccessful);
            // A first attempt that succeeds is expected to log one event and return without
            // retrying.
            Assert.Single(_sink.Events);
        }

        [Fact]
        public void CachedExecute_AnswersSameRequestFromCache_UntilItExpires_AndNotOneWithSwappedValues()
        {
            var client = TokenRestClient();
            var cache = new CachingService();

            var first = client.CachedExecute<GetTokenResponceContent>(TokenRequest(), _logger, cache, expiresSeconds: 1).Data.AccessToken;
            Assert.Equal(first, client.CachedExecute<GetTokenResponceContent>(TokenRequest(), _logger, cache, expiresSeconds: 1).Data.AccessToken);
            Assert.Single(_sink.Events);
            // Both requests have the same parameter names with the values swapped, so the cache
            // must tell them apart and each gets its own token.
            Assert.NotEqual(
                client.CachedExecute<GetTokenResponceContent>(TokenRequest().AddParameter("a", "1").AddParameter("b", "2"), _logger, cache).Data.AccessToken,
                client.CachedExecute<GetTokenResponceContent>(TokenRequest().AddParameter("a", "2").AddParameter("b", "1"), _logger, cache).Data.AccessToken);

            Thread.Sleep(1100);
            Assert.NotEqual(first, client.CachedExecute<GetTokenResponceContent>(TokenRequest(), _logger, cache, expiresSeconds: 1).Data.AccessToken);
        }
    }
}
