using Newtonsoft.Json;

namespace Awesome.Iiko.MtsClients.Models
{
    //
    // Краткое описание:
    //     Условие начисления/списания.
    public sealed class Preference
    {
        //
        // Краткое описание:
        //     Тип условия начисления/списания.
        [JsonProperty("type")]
        public Awesome.Iiko.MtsClients.Enum.PreferenceType Type { get; set; }

        //
        // Краткое описание:
        //     Процент списания/начисления.
        [JsonProperty("percent")]
        public decimal Percent { get; set; }

        //
        // Краткое описание:
        //     Сумма списания/начисления.
        [JsonProperty("size")]
        public decimal Size { get; set; }
    }
}
