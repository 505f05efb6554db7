using Awesome.Iiko.MtsClients.Models;
using Awesome.Iiko.MtsClients.ResponceContent;
using RestSharp;
using System;

namespace Awesome.Iiko.MtsClients.Interfaces
{
    /// <summary>
    /// Each lookup and history call comes in two forms, keyed by a Cloud guest Guid or by a card or
    /// bonus balance code.
    /// </summary>
    public interface IPremiumClient
    {
        /// <summary>
        /// Возвращает активность premium-подписки пользователя. Доступно, если указан идентификатор пользователя.
        /// </summary>
        /// <param name="clientId">Guid идентификатор гостя в Cloud</param>
        RestResponse<PremiumStatusResponceContent> GetPremiumStatus(Guid clientId);

        /// <summary>
        /// Возвращает активность premium-подписки пользователя. Доступно, если указан идентификатор пользователя.
        /// </summary>
        /// <param name="code">Код карты или бонусного баланса пользователя</param>
        RestResponse<PremiumStatusResponceContent> GetPremiumStatus(string code);

        /// <summary>
        /// Возвращает информацию об указанной локации в внутренней системе лояльности MTS
        /// </summary>
        /// <param name="locationId"></param>
        RestResponse<LocationDataResponceContent> GetLocationData(string locationId);

        /// <summary>
        /// Сохраняет информацию в истории покупок пользователя во внутреннюю систему лояльности по идентификатору пользователя.
        /// </summary>
        /// <param name="clientId">Guid идентификатор гостя в Cloud</param>
        /// <param name="locationId">Код ресторана в IC Cloud</param>
        /// <param name="orderId">Guid Код заказа в кассе</param>
        /// <param name="payTime">Дата и время оплаты</param>
        /// <param name="preferences">Перечень акционных предложений по позициям чека</param>
        RestResponse SetHistoryItem(Guid clientId, string locationId, Guid orderId, DateTime payTime, Preference[] preferences);

        /// <summary>
        /// Сохраняет информацию в истории покупок пользователя во внутреннюю систему лояльности по коду карты или бонусного баланса.
        /// </summary>
        /// <param name="code">Код карты или бонусного баланса пользователя</param>
        /// <param name="locationId">Код ресторана в IC Cloud</param>
        /// <param name="orderId">Guid Код заказа в кассе</param>
        /// <param name="payTime">Дата и время оплаты</param>
        /// <param name="preferences">Перечень акционных предложений по позициям чека</param>
        RestResponse SetHistoryItem(string code, string locationId, Guid orderId, DateTime payTime, Preference[] preferences);
    }
}
