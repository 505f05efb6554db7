// Stand-in for the MTS API server, so that the library can be tried and tested here: the real server
// can't be reached. It serves only the endpoints the library calls, with the data in appsettings.json,
// and keeps the tokens it issued and the history items it recorded in memory.
using System.Collections.Concurrent;
using System.Text.Json.Serialization;

MtsApi.Build(args).Run();

public static class MtsApi
{
    public const string Prefix = "/classification-mts-premium-api/1.0.5";

    /// <summary>Builds the app on the command line's --urls; its <see cref="Settings"/> and the recorded items, a <see cref="ConcurrentQueue{T}"/> of <see cref="RecordedItem"/>, are services.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var settings = builder.Configuration.Get<Settings>()!;
        var recorded = new ConcurrentQueue<RecordedItem>();
        builder.Services.AddSingleton(recorded).AddSingleton(settings);
        var app = builder.Build();
        var tokens = new ConcurrentDictionary<string, DateTimeOffset>();

        app.Use(async (context, next) =>
        {
            var authorization = context.Request.Headers.Authorization.ToString();
            if (context.Request.Path == "/token"
                || authorization.StartsWith("Bearer ") && tokens.TryGetValue(authorization["Bearer ".Length..], out var expires) && expires > DateTimeOffset.Now)
                await next();
            else
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        });

        app.MapPost("/token", async (HttpRequest request) =>
        {
            if (request.Headers.Authorization.ToString() != $"Basic {settings.AuthorizationToken}"
                || !request.HasFormContentType || (await request.ReadFormAsync())["grant_type"] != "client_credentials")
                return Results.Unauthorized();
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = DateTimeOffset.Now.AddSeconds(settings.TokenLifetimeSeconds);
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = settings.TokenLifetimeSeconds, scope = "wallet_transactions" });
        });

        Guest? ByGuid(Guid clientId) => settings.Guests.FirstOrDefault(g => g.Guid == clientId);
        Guest? ByCode(string code) => settings.Guests.FirstOrDefault(g => g.Code.ToString() == code);
        IResult Status(Guest? guest) => guest is null
            ? Results.NotFound()
            : Results.Json(new { status = guest.Status, properties = new { guid = guest.Guid, code = guest.Code } });
        IResult Record(Guest? guest, HistoryItem item)
        {
            if (guest is null) return Results.NotFound();
            recorded.Enqueue(new RecordedItem(guest, item));
            Console.WriteLine($"Recorded for guest {guest.Guid}: client_id={item.ClientId}, order_id={item.OrderId}, pay_time={item.PayTime:O}, preferences="
                + string.Join(", ", item.Preferences.Select(p => $"{p.Type} {p.Percent}% {p.Size}")));
            return Results.Ok();
        }

        app.MapGet(Prefix + "/{clientId:guid}", (Guid clientId) => Status(ByGuid(clientId)));
        app.MapGet(Prefix + "/code/{code}", (string code) => Status(ByCode(code)));
        app.MapPost(Prefix + "/{clientId:guid}", (Guid clientId, HistoryItem item) => Record(ByGuid(clientId), item));
        app.MapPost(Prefix + "/code/{code}", (string code, HistoryItem item) => Record(ByCode(code), item));
        app.MapGet(Prefix + "/pass/partners/locations/{locationId}", (string locationId) =>
            settings.Locations.FirstOrDefault(l => l.Id == locationId) is { } location
                ? Results.Json(new { address = location.Address })
                : Results.NotFound());
        return app;
    }
}

public record Settings(string AuthorizationToken, int TokenLifetimeSeconds, Guest[] Guests, Location[] Locations);
public record Guest(Guid Guid, long Code, string Status);
public record Location(string Id, string Address);
public record HistoryItem(
    [property: JsonPropertyName("client_id")] string ClientId,
    [property: JsonPropertyName("order_id")] Guid OrderId,
    [property: JsonPropertyName("pay_time")] DateTime PayTime,
    [property: JsonPropertyName("preferences")] HistoryPreference[] Preferences);
public record HistoryPreference(string Type, decimal Percent, decimal Size);
public record RecordedItem(Guest Guest, HistoryItem Item);
