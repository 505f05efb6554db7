using Awesome.Iiko.MtsClients.Interfaces;
using System.Net.Http;

namespace Awesome.Iiko.MtsClients.Models
{
    public sealed class MtsConfig : IMtsConfig
    {
        /// <summary>
        /// Базовый урл продакшн версии.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Токен авторизации.
        /// </summary>
        public string AuthorizationToken { get; set; }

        /// <summary>
        /// Уникальный идентификатор торговой точки.
        /// </summary>
        public string LocationId { get; set; }

        /// <summary>
        /// Дефолтные параметры MtsConfig.
        /// </summary>
        public static MtsConfig Default
        {
            // Builds a new instance on every read, so changing the returned object never alters
            // what later callers get.
            get
            {
                // Token and location are empty here and must be filled in before any authorised
                // call can succeed.
                return new MtsConfig
                {
                    Server = "https://api.mts.ru",
                    AuthorizationToken = string.Empty,
                    LocationId = string.Empty
                };
            }
        }
    }
}
