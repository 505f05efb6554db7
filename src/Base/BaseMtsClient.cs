/*
 * Base for MTS API clients: the constructor builds one RestClient from the config's Server
 * address, attaches an MtsAuthenticator created from the same config and cache, and exposes the
 * config, client and cache to derived clients, which send their requests through RestClient.
 */
using Awesome.Iiko.MtsClients.Interfaces;
using LazyCache;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System;

namespace Awesome.Iiko.MtsClients.Base
{
    /// <summary>
    /// Базовый класс Api.MTS.ru.
    /// </summary>
    public abstract class BaseMtsClient
    {
        /// <summary>
        /// Базовый <see cref="RestClient"/> клиента.
        /// </summary>
        public RestClient RestClient { get; private set; }

        /// <summary>
        /// Конфигурация Api.MTS.ru.
        /// </summary>
        public IMtsConfig SailPlayConfig { get; private set; }

        /// <summary>
        /// Реализация класса <see cref="IAppCache"/>.
        /// </summary>
        public IAppCache AppCache { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="config">Конфигурация Api.MTS.ru.</param>
        /// <param name="appCache">Реализация класса <see cref="IAppCache"/>.</param>
        protected BaseMtsClient(IMtsConfig config, IAppCache appCache = null)
        {
            this.SailPlayConfig = config;

            // This is a process-wide static setting, so it also affects every other
            // ServicePointManager-based connection in the process, not just this client.
            System.Net.ServicePointManager.UseNagleAlgorithm = false;

            // MaxTimeout works out to 5000 ms; deserialization failures are reported on the
            // response instead of being thrown.
            var options = new RestClientOptions
            {
                BaseUrl = new Uri(this.SailPlayConfig.Server),
                MaxTimeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds,

                FollowRedirects = true,
                MaxRedirects = 2,
                ThrowOnDeserializationError = false,
                Expect100Continue = true
            };
            this.RestClient = new RestClient(options)
            {
                Authenticator = new MtsAuthenticator(config, appCache)
            }
                .UseNewtonsoftJson();

            // The authenticator received the appCache argument as passed, possibly null; only this
            // property falls back to a fresh CachingService.
            AppCache = appCache ?? new CachingService();
        }
    }
}
