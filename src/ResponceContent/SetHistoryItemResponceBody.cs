using Awesome.Iiko.MtsClients.Models;
using Newtonsoft.Json;
using System;

namespace Awesome.Iiko.MtsClients.ResponceContent
{
    /// <summary>
    /// Request body sent when recording an accrual or redemption, even though the class name says
    /// response; PremiumClient serialises it into the POST body of both SetHistoryItem overloads.
    /// </summary>
    public sealed class SetHistoryItemResponceBody
    {
        //
        // Краткое описание:
        //     Уникальный локальный идентификатор партнера.
        [JsonProperty("client_id")]
        public string LocationId { get; set; }

        //
        // Краткое описание:
        //     Уникальный идентификатор заказа, по которому выполняется операция списания/начисления.
        [JsonProperty("order_id")]
        public Guid OrderId { get; set; }

        //
        // Краткое описание:
        //     Время оплаты заказа.
        [JsonProperty("pay_time")]
        public DateTime PayTime { get; set; }

        //
        // Краткое описание:
        //     Условия начисления или списания
        [JsonProperty("preferences")]
        public Preference[] Preferences { get; set; }
    }

    //
    // Краткое описание:
    //     Ответ сервера, получение данных о партнере.
    public sealed class LocationDataResponceContent
    {
        //
        // Краткое описание:
        //     Физический адрес объекта.
        [JsonProperty("address")]
        public string Address { get; set; }
    }
    //
    // Краткое описание:
    //     Ответ сервера, получение данных о токене.
    public sealed class GetTokenResponceContent
    {
        //
        // Краткое описание:
        //     Строка, содержащая токен доступа
        //
        // Примечания:
        //     Длина строки - 32 символа
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        //
        // Краткое описание:
        //     Scope доступа, wallet_transactions – подключен доступ к балансам и выполнению
        //     операции списания / начисления; wallet_transactions_manage – подключен доступ
        //     к начислениям бонусов, перерасчету транзакций и деактивации карт.
        [JsonProperty("scope")]
        public string Scope { get; set; }

        //
        // Краткое описание:
        //     Тип токена, фиксированное значение - Bearer.
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        //
        // Краткое описание:
        //     Время на которое выдается токен.
        //
        // Примечания:
        //     Измеряется в секундах
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
    /// <summary>
    /// Extra details attached to a status answer; both fields come back together inside the
    /// properties object.
    /// </summary>
    public sealed class PremiumStatusProperties
    {
        //
        // Краткое описание:
        //     Идентификатор клиента МТС Premium.
        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        //
        // Краткое описание:
        //     Код статуса клиента МТС Premium.
        [JsonProperty("code")]
        public long Code { get; set; }
    }

    /// <summary>
    /// Deserialised answer of both GetPremiumStatus overloads; Properties is null when the JSON has
    /// no properties object.
    /// </summary>
    public sealed class PremiumStatusResponceContent
    {
        //
        // Краткое описание:
        //     Объект, содержащий дополнительную информацию о статусе клиента.
        [JsonProperty("properties")]
        public PremiumStatusProperties Properties { get; set; }

        //
        // Краткое описание:
        //     Статус клиента.
        [JsonProperty("status")]
        public Awesome.Iiko.MtsClients.Enum.PremiumStatus Status { get; set; }
    }
}
