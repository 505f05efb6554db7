using System;
using System.Linq;
using System.Net.NetworkInformation;
using Awesome.Iiko.MtsClients.Clients;
using Awesome.Iiko.MtsClients.Enum;
using Awesome.Iiko.MtsClients.Models;
using LazyCache;
using Xunit;

namespace Awesome.Iiko.MtsClients.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share a single fixture instance and do not run in parallel
    /// with each other.
    /// </summary>
    [Collection("StandIn")]
    public sealed class PremiumClientTests
    {
        private readonly StandInFixture _standIn;

        public PremiumClientTests(StandInFixture standIn) => _standIn = standIn;

        [Fact]
        public void GetToken_GivesBearerToken_ReusesItFromCache_AndIsEmptyForWrongCredentials()
        {
            var token = new TokenClient(_standIn.Config()).GetToken();
            Assert.Equal("Bearer", token.TokenType);
            Assert.Equal(32, token.AccessToken.Length);

            var cache = new CachingService();
            var first = new TokenClient(_standIn.Config(), cache).GetToken();
            Assert.Equal(first.AccessToken, new TokenClient(_standIn.Config(), cache).GetToken().AccessToken);
            Assert.NotEqual(token.AccessToken, first.AccessToken);

            var config = _standIn.Config();
            config.AuthorizationToken = "wrong";
            Assert.Null(new TokenClient(config).GetToken().AccessToken);
        }

        [Fact]
        public void AuthorisedCalls_ShareOneTokenConnection_AndWithoutToken_ReturnUnauthorizedAccessException()
        {
            var port = new Uri(_standIn.Config().Server).Port;
            int Connections() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
            var before = Connections();
            var authorised = new PremiumClient(_standIn.Config());
            for (var i = 0; i < 3; i++)
                Assert.True(authorised.GetPremiumStatus(_standIn.Settings.Guests[0].Guid).IsSuccessful);
            // One connection for the token requests and one for the calls.
            Assert.True(Connections() - before <= 2);

            var config = _standIn.Config();
            config.AuthorizationToken = "wrong";

            // With a wrong token no bearer token is issued, and the call is expected to report
            // UnauthorizedAccessException in ErrorException instead of throwing.
            var response = new PremiumClient(config).GetPremiumStatus(_standIn.Settings.Guests[0].Guid);

            Assert.IsType<UnauthorizedAccessException>(response.ErrorException);
        }

        [Fact]
        public void GetPremiumStatus_ByGuidAndByCode_GivesStatusAndProperties_AndUnknownGuestFails()
        {
            var client = new PremiumClient(_standIn.Config(), new CachingService());
            foreach (var guest in _standIn.Settings.Guests)
            {
                // Each guest is looked up by GUID and by the decimal string of its numeric code,
                // and both responses must carry the same status, GUID and code.
                foreach (var response in new[] { client.GetPremiumStatus(guest.Guid), client.GetPremiumStatus(guest.Code.ToString()) })
                {
                    Assert.True(response.IsSuccessful);
                    Assert.Equal(guest.Status, response.Data.Status.ToString());
                    Assert.Equal(guest.Guid, response.Data.Properties.Guid);
                    Assert.Equal(guest.Code, response.Data.Properties.Code);
                }
            }

            foreach (var response in new[] { client.GetPremiumStatus(Guid.NewGuid()), client.GetPremiumStatus("1") })
            {
                Assert.False(response.IsSuccessful);
                Assert.Null(response.Data);
            }
        }

        [Fact]
        public void SetHistoryItem_ByGuidAndByCode_IsRecorded()
        {
            var config = _standIn.Config();
            var client = new PremiumClient(config, new CachingService());
            var guest = _standIn.Settings.Guests[0];
            var payTime = new DateTime(2026, 12, 13, 12, 30, 15);
            // Fresh order ids pick out this test's two items from the shared queue; Single throws
            // if either is missing or recorded twice.
            var byGuid = Guid.NewGuid();
            var byCode = Guid.NewGuid();

            Assert.True(client.SetHistoryItem(guest.Guid, config.LocationId, byGuid, payTime,
                new[] { new Preference { Type = PreferenceType.Discount, Percent = 10, Size = 150 } }).IsSuccessful);
            Assert.True(client.SetHistoryItem(guest.Code.ToString(), config.LocationId, byCode, payTime,
                new[] { new Preference { Type = PreferenceType.Gift, Size = 1 } }).IsSuccessful);

            var recorded = _standIn.Recorded.ToArray();
            var first = recorded.Single(r => r.Item.OrderId == byGuid);
            var second = recorded.Single(r => r.Item.OrderId == byCode);
            foreach (var item in new[] { first, second })
            {
                Assert.Equal(guest, item.Guest);
                // The location id, not the guest, is expected in the client_id field of the posted
                // item.
                Assert.Equal(config.LocationId, item.Item.ClientId);
                Assert.Equal(payTime, item.Item.PayTime);
            }
            // Discount is expected to be sent as "percent" and Gift as "gift", and a Gift with no
            // Percent set arrives with 0.
            Assert.Equal(new HistoryPreference("percent", 10, 150), first.Item.Preferences.Single());
            Assert.Equal(new HistoryPreference("gift", 0, 1), second.Item.Preferences.Single());
        }

        [Fact]
        public void GetLocationData_GivesAddress()
        {
            var config = _standIn.Config();

            var response = new PremiumClient(config).GetLocationData(config.LocationId);

            Assert.Equal(_standIn.Settings.Locations[0].Address, response.Data.Address);
        }
    }
}
