using System;
using System.Text.RegularExpressions;

namespace Awesome.Iiko.MtsClients.Helpers
{
    /// <summary>
    /// Класс-хелпер для получения GUID из ссылок Бонусной программы МТС.
    /// </summary>
    public static class BonusLinkHelper
    {
        /// <summary>
        /// Адрес ссылки бонусной программы (премиальной) МТС.
        /// </summary>
        public const string HostPremium = "premium.mts.ru";

        /// <summary>
        /// Паттерн для регулирующего выражения нахождения GUID-а.
        /// </summary>
        public const string GuidPattern = @"([a-z0-9]{8}-([a-z0-9]{4}-){3}[a-z0-9]{12})";

        /// <summary>
        /// Возвращает GUID из ссылки МТС.
        /// </summary>
        /// <param name="link">Ссылка с GUID-ом.</param>
        /// <returns>GUID.</returns>
        public static Guid GetGuidFromLink(string link)
        {
            // The pattern takes only lowercase letters; uppercase GUIDs or links without a match
            // give an empty string and Guid.Parse throws FormatException. A null link throws
            // ArgumentNullException.
            return Guid.Parse(Regex.Match(link, GuidPattern).Value);
        }

    }
}
