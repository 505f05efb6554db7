// What a point of sale does with the library:
// dotnet run --project example -- <server> <authorizationToken> <premium link> <code> <locationId>
using System;
using Awesome.Iiko.MtsClients.Clients;
using Awesome.Iiko.MtsClients.Enum;
using Awesome.Iiko.MtsClients.Helpers;
using Awesome.Iiko.MtsClients.Models;
using LazyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;

// The arguments are positional as in the usage line above, and fewer than five make args[4] throw
// IndexOutOfRangeException before any request is sent.
var config = new MtsConfig { Server = args[0], AuthorizationToken = args[1], LocationId = args[4] };
var client = new PremiumClient(config, new CachingService());
// The same guest is reached two ways, by the GUID taken from the premium link and by the code, so
// each call below runs once for each.
var clientId = BonusLinkHelper.GetGuidFromLink(args[2]);
var code = args[3];

Print("Status by GUID", client.GetPremiumStatus(clientId));
Print("Status by code", client.GetPremiumStatus(code));
Print("Location", client.GetLocationData(config.LocationId));
// Each history item gets a fresh Guid as its order id and the local current time as its pay time.
Print("History item by GUID", client.SetHistoryItem(clientId, config.LocationId, Guid.NewGuid(), DateTime.Now,
    new[] { new Preference { Type = PreferenceType.Discount, Percent = 10, Size = 150 } }));
Print("History item by code", client.SetHistoryItem(code, config.LocationId, Guid.NewGuid(), DateTime.Now,
    new[] { new Preference { Type = PreferenceType.Gift, Size = 1 } }));

static void Print(string title, RestResponse response)
{
    // The parameter is the non-generic RestResponse, so Data is read by reflection; a typed
    // RestResponse<T> has that property and its value is printed, otherwise only the status code
    // is.
    var data = response.GetType().GetProperty("Data")?.GetValue(response);
    // StringEnumConverter writes enum values such as the premium status by name instead of by
    // number.
    Console.WriteLine(response.IsSuccessful
        ? $"{title}: {(int)response.StatusCode} {(data == null ? "" : JsonConvert.SerializeObject(data, new StringEnumConverter()))}"
        : $"{title}: {(int)response.StatusCode} {response.ErrorMessage}");
}
