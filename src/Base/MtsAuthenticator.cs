/*
 * Puts a bearer-style token on each RestSharp request. The constructor builds one TokenClient from
 * the config and the shared app cache. Authenticate asks that client for a token, checks it, and
 * writes it into the Authorization header.
 */
using Awesome.Iiko.MtsClients.Clients;
using Awesome.Iiko.MtsClients.Interfaces;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;
using System;
using System.Threading.Tasks;
using LazyCache;

namespace Awesome.Iiko.MtsClients.Base
{
    public sealed class MtsAuthenticator : IAuthenticator
    {
        private const string NameParamToken = "Authorization";
        readonly IMtsConfig _config;
        public readonly IAppCache _appCache;
        readonly TokenClient _tokenClient;
        public MtsAuthenticator(IMtsConfig config, IAppCache appCache)
        {
            _config = config;
            _appCache = appCache;
            _tokenClient = new TokenClient(_config, _appCache);
        }
        /// <summary>
        /// Errors never escape synchronously: any exception, including the checks below, is logged
        /// and returned as a faulted ValueTask, so the caller sees it on await.
        /// </summary>
        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            ValueTask result;
            try
            {
                // One TokenClient, and so one connection pool, serves every request; the shared app
                // cache is what lets token reuse survive across calls.
                var token = _tokenClient.GetToken();

                // A missing token and a blank access token each become
                // UnauthorizedAccessException.
                if (token == null)
                {
                    throw new UnauthorizedAccessException("Authorization request response contains no data");
                }

                if (string.IsNullOrWhiteSpace(token.AccessToken))
                {
                    throw new UnauthorizedAccessException("Authorization response does not contain an access token");
                }
                // Header value is the type, a space, then the token: "Bearer" with "abc" gives
                // "Bearer abc".
                request.AddOrUpdateHeader(NameParamToken, $"{token.TokenType} {token.AccessToken}");

                result = new ValueTask();

            }
            catch (Exception exception)
            {
                Log.Error(exception, "Authentication failed: {ErrorMessage}", exception.Message);
                result = new ValueTask(Task.FromException(exception));
            }
            return result;
        }

    }
}
