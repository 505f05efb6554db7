using Awesome.Iiko.MtsClients.Base;
using Awesome.Iiko.MtsClients.Enum;
using Awesome.Iiko.MtsClients.Extensions;
using Awesome.Iiko.MtsClients.Interfaces;
using Awesome.Iiko.MtsClients.Models;
using Awesome.Iiko.MtsClients.ResponceContent;
using LazyCache;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;

namespace Awesome.Iiko.MtsClients.Clients
{
    /// <summary>
    /// Контур работы с операциями начисления и списания премиальных скидок МТС.
    /// </summary>
    public sealed class PremiumClient : BaseMtsClient, IPremiumClient
    {
        /// <summary>
        /// The same path serves the status GET and the accrual POST, one selected by the HTTP
        /// method.
        /// </summary>
        private const string UriPathForGetPremiumStatus = "classification-mts-premium-api/1.0.5/{0}";
        private const string UriPathForGetPremiumStatusByCode = "classification-mts-premium-api/1.0.5/code/{0}";
        private const string UriPathForGetLocationData = "classification-mts-premium-api/1.0.5/pass/partners/locations/{0}";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="config">Класс содержащий токен авторизации Api.MTS.ru.</param>
        /// <param name="appCache">Реализация класса <see cref="IAppCache"/>.</param>
        public PremiumClient(IMtsConfig config, IAppCache appCache = null)
            : base(config, appCache)
        {
        }

        /// <summary>
        /// Возвращает статус клиентов МТС Premium.
        /// </summary>
        /// <param name="clientId">Идентификатор клиента.</param>
        /// <returns>Информацию о статусе клиентов МТС Premium <seealso cref="PremiumStatus"/>.</returns>
        public RestResponse<PremiumStatusResponceContent> GetPremiumStatus(Guid clientId)
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = string.Format(UriPathForGetPremiumStatus, clientId),
                    Method = Method.Get
                };

                // Runs once with no retries; the Execute extension already turns transport
                // exceptions into an error response.
                return this.RestClient.Execute<PremiumStatusResponceContent>(request, Log.Logger);
            }
            catch (Exception e)
            {
                Log.Error(e, "The request ended with an error: {ErrorMessage}", e.Message);
                return new RestResponse<PremiumStatusResponceContent>() { ErrorException = e, ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Возвращает статус клиентов МТС Premium.
        /// </summary>
        /// <param name="code">Код, содержащийся в статус-коде.</param>
        /// <returns>Информацию о статусе клиентов МТС Premium <seealso cref="PremiumStatus"/>.</returns>
        public RestResponse<PremiumStatusResponceContent> GetPremiumStatus(string code)
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = string.Format(UriPathForGetPremiumStatusByCode, code),
                    Method = Method.Get
                };

                return this.RestClient.Execute<PremiumStatusResponceContent>(request, Log.Logger);
            }
            catch (Exception e)
            {
                Log.Error(e, "The request ended with an error: {ErrorMessage}", e.Message);
                return new RestResponse<PremiumStatusResponceContent>() { ErrorException = e, ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Фиксирует начисление или списание баллов МТС Premium.
        /// </summary>
        /// <param name="clientId">Идентификатор клиента.</param>
        /// <param name="locationId">Уникальный идентификатор торговой точки.</param>
        /// <param name="orderId">Уникальный идентификатор заказа.</param>
        /// <param name="payTime">Время оплаты.</param>
        /// <param name="preferences">Определяет условия начисления.</param>
        /// <returns>Информацию в реализации <see cref="RestResponse"/>.</returns>
        public RestResponse SetHistoryItem(Guid clientId, string locationId, Guid orderId, DateTime payTime, Preference[] preferences)
        {
            try
            {
                var request = new RestRequest { Resource = string.Format(UriPathForGetPremiumStatus, clientId), Method = Method.Post }
                    .AddHeader("Content-Type", "application/json")
                    .AddHeader("Accept", "application/json")
                    .AddBody(new SetHistoryItemResponceBody { LocationId = locationId, OrderId = orderId, PayTime = payTime, Preferences = preferences });

                // A write is retried up to 25 times every 5 s, about two minutes in all, but only
                // on transport failures, not on HTTP error statuses.
                return this.RestClient.SafeExecute(request, Log.Logger, retryCount: 25, sleepSeconds: 5);
            }
            catch (Exception e)
            {
                Log.Error(e, "The request ended with an error: {ErrorMessage}", e.Message);
                return new RestResponse() { ErrorException = e, ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Фиксирует начисление или списание баллов МТС Premium.
        /// </summary>
        /// <param name="code">Код, содержащийся в статус-коде.</param>
        /// <param name="locationId">Уникальный идентификатор торговой точки.</param>
        /// <param name="orderId">Уникальный идентификатор заказа.</param>
        /// <param name="payTime">Время оплаты.</param>
        /// <param name="preferences">Определяет условия начисления.</param>
        /// <returns>Информацию в реализации <see cref="RestResponse"/>.</returns>
        public RestResponse SetHistoryItem(string code, string locationId, Guid orderId, DateTime payTime, Preference[] preferences)
        {
            try
            {
                // The code is put into the path as given, with no escaping.
                var request = new RestRequest { Resource = string.Format(UriPathForGetPremiumStatusByCode, code), Method = Method.Post }
                .AddHeader("Content-Type", "application/json")
                .AddHeader("Accept", "application/json")
                .AddBody(new SetHistoryItemResponceBody { LocationId = locationId, OrderId = orderId, PayTime = payTime, Preferences = preferences });

                return this.RestClient.SafeExecute(request, Log.Logger, retryCount: 25, sleepSeconds: 5);
            }
            catch (Exception e)
            {
                Log.Error(e, "The request ended with an error: {ErrorMessage}", e.Message);
                return new RestResponse() { ErrorException = e, ErrorMessage = e.Message };
            }
        }

        //
        // Краткое описание:
        //     Возвращает данные о партнере.
        //
        // Параметры:
        //   locationId:
        //     Уникальный локальный идентификатор партнера.
        //
        // Возврат:
        //     Информация о партнере.
        public RestResponse<LocationDataResponceContent> GetLocationData(string locationId)
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = string.Format(UriPathForGetLocationData, locationId),
                    Method = Method.Get
                };

                return this.RestClient.Execute<LocationDataResponceContent>(request, Log.Logger);
            }
            catch (Exception e)
            {
                Log.Error(e, "The request ended with an error: {ErrorMessage}", e.Message);
                return new RestResponse<LocationDataResponceContent>() { ErrorException = e, ErrorMessage = e.Message };
            }
        }

    }
}
