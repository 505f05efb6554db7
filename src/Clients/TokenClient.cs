/*
 * Obtains an OAuth client-credentials token: GetToken posts a form with
 * grant_type=client_credentials and a Basic Authorization header to the token resource, retrying
 * through SafeExecute. When an IAppCache was supplied, it caches the result for the lifetime the
 * server reports. Errors never propagate: any failure yields an empty GetTokenResponceContent, so
 * callers must check AccessToken. The RestClient here is separate from BaseMtsClient's and carries
 * no authenticator.
 */
using Serilog;
using LazyCache;
using RestSharp;
using System;
using System.Net;
using Serilog.Core;
using Awesome.Iiko.MtsClients.ResponceContent;
using RestSharp.Serializers.NewtonsoftJson;
using System.Linq;
using Awesome.Iiko.MtsClients.Extensions;
using Awesome.Iiko.MtsClients.Interfaces;

namespace Awesome.Iiko.MtsClients.Clients
{
    /// <summary>
    /// Контур авторизации Api.MTS.ru.
    /// </summary>
    public sealed class TokenClient
    {
        private const string UriPathForGetToken = "token";

        /// <summary>
        /// The Basic scheme, used for the client-credentials token request.
        /// </summary>
        private const string BasicSchemeName = "Basic";
        private const string AuthorizationHeaderName = "Authorization";
        private const string ContentTypeHeaderName = "Content-Type";
        private const string ContentTypeHeaderValue = "application/x-www-form-urlencoded";

        private const string GrantTypeParamName = "grant_type";
        private const string GrantTypeParamValue = "client_credentials";

        #region Private Fields

        public readonly RestClient _restClient;
        public readonly IMtsConfig _config;
        /// <summary>
        /// A null cache disables caching in GetToken; unlike BaseMtsClient, no default cache is
        /// created here.
        /// </summary>
        public readonly IAppCache _appCache;

        #endregion Private Fields

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="config">Класс содержащий токен авторизации Api.MTS.ru.</param>
        /// <param name="appCache">Сервис для кэширования.</param>
        public TokenClient(IMtsConfig config, IAppCache appCache = null)
        {
            _config = config;
            _appCache = appCache;

            ServicePointManager.UseNagleAlgorithm = false;

            var options = new RestClientOptions
            {
                BaseUrl = new Uri(_config.Server),
                MaxTimeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds,

                FollowRedirects = true,
                MaxRedirects = 1
            };

            _restClient = new RestClient(options);
            _restClient.UseNewtonsoftJson();
        }

        /// <summary>
        /// Запрашивает токен авторизации.
        /// </summary>
        /// <returns>Ответ в виде <see cref="GetTokenResponceContent"/> объекта.</returns>
        public GetTokenResponceContent GetToken()
        {
            GetTokenResponceContent result;
            try
            {
                // AuthorizationToken is inserted after "Basic " as is, with no encoding applied.
                // The grant_type parameter is sent as a form body on this POST.
                var request = new RestRequest(UriPathForGetToken, Method.Post)
                    .AddHeader(AuthorizationHeaderName, string.Format("{0} {1}", BasicSchemeName, _config.AuthorizationToken))
                    .AddHeader(ContentTypeHeaderName, ContentTypeHeaderValue)
                    .AddParameter(GrantTypeParamName, GrantTypeParamValue);

                // The key is the resource plus every parameter, headers included, written as
                // name=value and joined by '&', e.g. "token-Authorization=Basic
                // <token>&Content-Type=application/x-www-form-urlencoded&grant_type=client_credentials",
                // so different credentials get separate entries.
                var cacheKey = $"{request.Resource}-{string.Join("&", request.Parameters?.Select(item => $"{item.Name}={item.Value}"))}";
                if (_appCache == null)
                {
                    // Without a cache every call hits the server: up to 4 attempts with no pause,
                    // and a missing response or body becomes an empty token.
                    result = _restClient.SafeExecute<GetTokenResponceContent>(request, Log.Logger, retryCount: 3, sleepSeconds: 0)?.Data ?? new GetTokenResponceContent();
                }
                else if (_appCache.TryGetValue(cacheKey, out object cache))
                {
                    Log.Information("Resource: {Resource} responce get from cache.", request.Resource);
                    result = _appCache.Get<GetTokenResponceContent>(cacheKey);
                }
                else
                {
                    var resp = _restClient.SafeExecute<GetTokenResponceContent>(request, Log.Logger, retryCount: 3, sleepSeconds: 0);
                    // A failed or empty response gets an expiry of now, so it is effectively not
                    // reused on the next call. A good one stays for ExpiresIn seconds; e.g.
                    // expires_in 3600 keeps it one hour, with no safety margin.
                    var dateTimeOffset = resp is null
                        ? DateTimeOffset.Now
                        : !resp.IsSuccessful
                        ? DateTimeOffset.Now
                        : resp.Data is null
                        ? DateTimeOffset.Now
                        : DateTimeOffset.Now.AddSeconds(resp.Data.ExpiresIn);
                    // If another caller stored the key first, GetOrAdd returns that entry and this
                    // response is discarded.
                    result = _appCache.GetOrAdd(cacheKey, () => resp?.Data ?? new GetTokenResponceContent(), dateTimeOffset);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Authorization request failed with error: {ErrorMessage}", e.Message);
                result = new GetTokenResponceContent();
            }

            return result;
        }
    }
}
