/*
 * Inactive is 0, the default, so unset values read as inactive.
 */
namespace Awesome.Iiko.MtsClients.Enum
{
    public enum PremiumStatus
    {
        Inactive,
        Active
    }

}
