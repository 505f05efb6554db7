/*
 * Adds logging, retry and caching around RestSharp execution. The logger-taking Execute overloads
 * turn thrown exceptions into failed responses and log each call with its duration in a finally
 * block. SafeExecute wraps them in a Polly retry policy, so every attempt is logged separately,
 * and CachedExecute memoizes a response by resource and parameters.
 */
using LazyCache;
using Polly;
using RestSharp;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Awesome.Iiko.MtsClients.Extensions
{
    public static class RestClientExtensions
    {
        /// <summary>
        /// Logging must not disturb the call: the whole body is guarded, so a failure here, such as
        /// ToDictionary meeting two parameters with the same name, becomes one error entry instead
        /// of an exception out of the caller's finally block.
        /// </summary>
        private static void ExecuteToLog(RestClient client, RestRequest request, RestResponse response, ILogger logger, Stopwatch stopwatch)
        {
            try
            {
                // Authorization header values are replaced by "***" whatever the case of the
                // header name.
                var requestToLog = new
                {
                    resource = request.Resource,
                    // Оставляю на случай, если клиент будет делать GET-запросы методом Execute<T>.
                    parameters = request.Parameters?
                                 .Where(i => i.Type == ParameterType.GetOrPost)
                                 .ToDictionary(item => item.Name, item => item.Value),
                    // Заголовки запроса.
                    headers = request.Parameters?
                                  .Where(i => i.Type == ParameterType.HttpHeader)
                                  .ToDictionary(item => item.Name,
                                      item => string.Equals(item.Name, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : item.Value)
                };
                // Any body containing "access_token", such as a token response, is masked entirely
                // rather than partially.
                var responseToLog = new
                {
                    elapsed = stopwatch.Elapsed,
                    statusCode = response?.StatusCode,
                    content = response?.Content != null && response.Content.Contains("access_token") ? "***" : response?.Content,
                    errorMessage = response?.ErrorMessage,
                    responseUri = response?.ResponseUri
                };

                // Branch order is: no response, then failure (an error exception or a non-success
                // status), then success. Failures log at Error, successes at Information.
                if (response == null)
                {
                    logger?.Error("{Method} {AbsolutePath} failed.", request.Method, client.BuildUri(request).AbsolutePath);
                }
                else if (response.ErrorException != null || !response.IsSuccessful)
                {
                    // This is an exact type match; a cancelled task is reported as a timeout
                    // without the request and response details.
                    if (response.ErrorException?.GetType() == typeof(TaskCanceledException))
                    {
                        logger.Error("{Method} {AbsolutePath} failed: Response timed out.", request.Method, client.BuildUri(request).AbsolutePath);
                    }
                    else
                    {
                        logger.Error(response.ErrorException, "{Method} {AbsolutePath} failed.\n{@Request}\n{@Response}",
                        request.Method, client.BuildUri(request).AbsolutePath, requestToLog, responseToLog);
                    }
                }
                else
                {
                    logger?.Information(response.ErrorException, "{Method} {AbsolutePath}\n{@Request}\n{@Response}", request.Method, client.BuildUri(request).AbsolutePath, requestToLog, responseToLog);
                }
            }
            catch (Exception e)
            {
                logger?.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Calls RestSharp's own Execute&lt;T&gt; without a logger, not itself; this overload
        /// differs by its ILogger parameter.
        /// </summary>
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            // Argument checks run before timing starts, so null arguments throw and nothing is
            // logged.
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            RestResponse<T> result = null;

            var stopwatch = Stopwatch.StartNew();
            try
            {
                // Assigning inside the return lets the finally block log the very object being
                // returned.
                return result = client.Execute<T>(request);
            }
            catch (Exception e)
            {
                // The synthetic response has StatusCode 0 and an ErrorException, so SafeExecute
                // treats it as retryable and the log reports it as failed.
                return result = new RestResponse<T>() { ErrorException = e, ErrorMessage = e.Message };
            }
            finally
            {
                // The stopwatch stops before logging, so elapsed time excludes the logging; this
                // runs on both the success path and the exception path.
                stopwatch.Stop();
                ExecuteToLog(client, request, result, logger, stopwatch);
            }
        }

        /// <summary>
        /// Non-generic twin of Execute&lt;T&gt;, with the same validation, exception conversion and
        /// logging.
        /// </summary>
        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            RestResponse result = null;

            var stopwatch = Stopwatch.StartNew();
            try
            {
                // Uses RestSharp's non-logging Execute; any exception goes to the catch below.
                return result = client.Execute(request);
            }
            catch (Exception e)
            {
                return result = new RestResponse() { ErrorException = e, ErrorMessage = e.Message };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, result, logger, stopwatch);
            }
        }

        /// <summary>
        /// Retries when no HTTP status was received (StatusCode 0) or an ErrorException is set; an
        /// HTTP error status alone is retried only if it came with an ErrorException. Waits are
        /// fixed at sleepSeconds, and retryCount counts retries, so attempts = retryCount + 1. With
        /// PremiumClient's 25 and 5 s, that means up to 26 attempts and 125 s of waiting, plus up
        /// to a 5 s timeout per attempt. After the last retry, Polly returns the final failed
        /// response.
        /// </summary>
        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger logger, int retryCount = 5, int sleepSeconds = 1)
            where T: class
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            return Policy
                .HandleResult<RestResponse<T>>(item => item.StatusCode == 0)
                .OrResult(item => item.ErrorException != null)
                .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds),
                (restResponse, timeSpan, retryNumber, context) =>
                {
                    // Runs before each wait, logging the failed attempt's status, delay, attempt
                    // number, URI and body.
                    logger.Information("Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}",
                    restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri, restResponse.Result.Content);
                })
                .Execute(() => client.Execute<T>(request, logger));
        }

        /// <summary>
        /// Applies the same retry policy to untyped responses; SetHistoryItem uses it.
        /// </summary>
        public static RestResponse SafeExecute(this RestClient client, RestRequest request, ILogger logger, int retryCount = 5, int sleepSeconds = 1)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            return Policy
                .HandleResult<RestResponse>(item => item.StatusCode == 0)
                .OrResult(item => item.ErrorException != null)
                .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds),
                (restResponse, timeSpan, retryNumber, context) =>
                {
                    logger.Information("Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}",
                    restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri, restResponse.Result.Content);
                }).
                Execute(() => client.Execute(request, logger));
        }

        /// <summary>
        /// Выполняет запрос. Метод нужно использовать, если необходимо запросить один и тот же URL в течение времени.
        /// </summary>
        /// <typeparam name="T">Тип ожидаемого результата.</typeparam>
        /// <param name="client">Реализация интерфейса <see cref="RestClient"/>.</param>
        /// <param name="request">Реализация интерфейса <see cref="RestRequest"/>.</param>
        /// <param name="logger">Реализация интерфейса <see cref="ILogger"/>.</param>
        /// <param name="appCache">Реализация интерфейса <see cref="IAppCache"/>.</param>
        /// <param name="expiresSeconds">Время задержки в секундах.</param>
        /// <returns>Результат в реализации <see cref="RestResponse"/> интерфейса.</returns>
        /// <exception cref="ArgumentNullException">Если не введен <see cref="RestClient"/> интерфейс.</exception>
        public static RestResponse<T> CachedExecute<T>(this RestClient client, RestRequest request, ILogger logger, IAppCache appCache, int expiresSeconds = 30)
            where T : class
        {
            // The key joins parameter names and values, so requests differing in either get their
            // own entries. A failed response is cached as well and served until it expires.
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            // Для исключения конфликтов ключ составляется из адреса, имён и значений параметров.
            return appCache.GetOrAdd($"{ request.Resource }-{ string.Join("&", request.Parameters?.Select(item => $"{item.Name}={item.Value}")) }", () => logger != null ? client.Execute<T>(request, logger) : client.Execute<T>(request), DateTimeOffset.Now.AddSeconds(expiresSeconds));
        }
    }
}
