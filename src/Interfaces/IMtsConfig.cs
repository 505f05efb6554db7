/*
 * Settable settings: authorization token, server and location id.
 */
namespace Awesome.Iiko.MtsClients.Interfaces
{
    public interface IMtsConfig
    {
        string AuthorizationToken { get; set; }
        string Server { get; set; }
        string LocationId { get; set; }
    }
}
