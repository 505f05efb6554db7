using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.MtsClients.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace Awesome.Iiko.MtsClients.Tests
{
    /// <summary>The MTS API stand-in, started once in-process with the data in its appsettings.json.</summary>
    public sealed class StandInFixture : System.IDisposable
    {
        public WebApplication App { get; } = MtsApi.Build(new[] { "--urls", "http://127.0.0.1:0" });
        public Settings Settings { get; }
        public ConcurrentQueue<RecordedItem> Recorded { get; }

        public StandInFixture()
        {
            Settings = App.Services.GetRequiredService<Settings>();
            Recorded = App.Services.GetRequiredService<ConcurrentQueue<RecordedItem>>();
            App.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>A new config pointed at the stand-in, with the token it accepts and its first location.</summary>
        public MtsConfig Config() => new MtsConfig
        {
            Server = App.Urls.Single(),
            AuthorizationToken = Settings.AuthorizationToken,
            LocationId = Settings.Locations[0].Id
        };

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("StandIn")]
    public sealed class StandInCollection : ICollectionFixture<StandInFixture> { }

    /// <summary>Keeps the log events written to it.</summary>
    public sealed class MemorySink : ILogEventSink
    {
        public List<LogEvent> Events { get; } = new List<LogEvent>();
        public void Emit(LogEvent logEvent) => Events.Add(logEvent);
    }
}
