/*
 * Holds the XML namespace shared by the Coolendar2 data contracts.
 */
namespace Weldefen.Coolendar2Api.ServiceContracts
{
    internal static class ServiceNamespaces
    {
        public const string Coolendar2 = "http://weldefen.com/WCF/Coolendar2";
    }
}
