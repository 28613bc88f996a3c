/*
 * Exposes a vendor identifier and the user's device name as strings.
 */
namespace CALDATO.Xamarin.Common.Services
{
    public interface IIdentifierForDevice
    {
        string IdentifierForVendor { get; }
        string UserDeviceName { get; }
    }
}
