/*
 * Location contract over Xamarin.Essentials types: one fetch returns nothing and one returns a
 * Location, both taking an accuracy that defaults to Medium and a timeout. It also names a
 * location, exposes the current location and checks permission.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CALDATO.Xamarin.Common.Services
{
#pragma warning disable IDE0060 // Remove unused parameter
    public interface IGeoLocationService
    {
        Task GetLocationAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Medium, int timeoutSeconds = 5000);
        Task<Location> GetCurrentLocationAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Medium, int timeoutSeconds = 5000);
        Task<string> GetLocationName(Location location);
        Location CurrentLocation { get; }
        bool PermissionGranted { get; }
        Task<bool> VerifyPermissionAsync();
    }
#pragma warning restore IDE0060 // Remove unused parameter
}
