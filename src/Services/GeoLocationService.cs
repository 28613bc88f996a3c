/*
 * Keeps a current device location and checks location permission, running each platform location
 * call on the main thread. The constructor starts one background fetch. GetLocationAsync uses the
 * last known fix and calls GetCurrentLocationAsync for a fresh one when that fix is too coarse or
 * too old, with AccuracyMeters giving the per-platform limit. Both fetch methods update
 * CurrentLocation. VerifyPermissionAsync updates PermissionGranted and holds the shared exclusive
 * lock only while it reads the status.
 */
using CALDATO.Xamarin.Common.Utils;

namespace CALDATO.Xamarin.Common.Services;

public class GeoLocationService : IGeoLocationService
{
    private readonly ILogging _logging;
    private readonly Permissions.LocationWhenInUse _permissions;
    /// <summary>
    /// Comes from the dependency service, so the permission read below waits on other operations
    /// run through the same lock instance.
    /// </summary>
    private readonly IExclusiveOperationService _exclusiveOperationService;
    public double FrequencySeconds { get; }
    /// <summary>
    /// Null until a fix arrives; a fetch that returns null or fails keeps the previous value.
    /// </summary>
    public Location? CurrentLocation { get; private set; } = null;
    public bool PermissionGranted { get; private set; } = false;

    public GeoLocationService(int frequencySeconds = 30)
    {
        _logging = DependencyService.Get<ILogging>();
        _permissions = new Permissions.LocationWhenInUse();
        _exclusiveOperationService = DependencyService.Get<IExclusiveOperationService>();
        FrequencySeconds = frequencySeconds;
        // The constructor does not await this fetch and returns first, so CurrentLocation may
        // still be null right after construction.
        Task.Run(() => GetLocationAsync());
    }

    public async Task<bool> VerifyPermissionAsync()
    {
        // The status check, the prompt and the request all run on the main thread, and the method
        // returns only after that work completes.
        await Device.InvokeOnMainThreadAsync(async () =>
        {
            PermissionStatus permission;
            // Only the status read is under the exclusive lock; the alert and the request below
            // run after it is released.
            using (await _exclusiveOperationService.ExclusiveOperationAsync())
            {
                permission = await _permissions.CheckStatusAsync();
            }
            PermissionGranted = permission == PermissionStatus.Granted;
            switch (permission)
            {
                // PermissionGranted stays false here even if the user opens Settings; only a later
                // call sees the new status.
                case PermissionStatus.Denied:
                    var page = Application.Current.CurrentPage();
                    if (page is null) break;
                    var response = await page.DisplayAlert("Unable to collect evidence",
                        "In order to collect evidence, Location Services must be enabled.  Select \"Settings\" to change this to \"While Using the App\" now.",
                        "Settings", "Cancel");
                    if (response) AppInfo.ShowSettingsUI();
                    break;

                case PermissionStatus.Disabled:
                case PermissionStatus.Restricted:
                    _logging.LogEvent(AppLogLevel.Error, "GeoLocationService.VerifyPermissionAsync: PermissionStatus=" + permission.ToString());
                    break;

                case PermissionStatus.Granted:                      // Good to go - do nothing
                    break;

                // Only an unknown status prompts the user; a denied one is sent to the settings
                // screen instead.
                case PermissionStatus.Unknown:
                    permission = await _permissions.RequestAsync();
                    PermissionGranted = permission == PermissionStatus.Granted;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        });
        return PermissionGranted;
    }

    /// <summary>
    /// The last known fix is used at once; a fresh fix is requested only when there is none, or it
    /// is too coarse or older than FrequencySeconds.
    /// </summary>
    public async Task GetLocationAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Medium, int timeoutSeconds = 5000)
    {
        // Every exception is logged and swallowed below, so the constructor's background call
        // never faults and callers never see an error.
        try
        {
            Location? newLocation = null;
            // A cached fix costs no new reading but may be stale or imprecise.
            await Device.InvokeOnMainThreadAsync(async () => newLocation = await Geolocation.GetLastKnownLocationAsync());
            if (newLocation is not null)
            {
                // The cached fix is published before any refresh, so callers get a value even if
                // the refresh fails or times out.
                CurrentLocation = newLocation;
                // For example, Medium on Android allows 300 m, so a fix reported at 450 m is
                // refreshed; with the default 30 s, a 45 s old fix is refreshed too. A null
                // Accuracy compares as false and alone never triggers a refresh.
                if (newLocation.Accuracy > AccuracyMeters(accuracy)
                    || DateTime.UtcNow.Subtract(newLocation.Timestamp.DateTime).TotalSeconds
                    > FrequencySeconds) await GetCurrentLocationAsync(accuracy, timeoutSeconds);
                // Logged whether or not the refresh ran or succeeded, since
                // GetCurrentLocationAsync catches its own failures.
                _logging.LogEvent(AppLogLevel.Info, GetType().Name + ".GetLocationAsync Location Captured");
            }
            else await GetCurrentLocationAsync(accuracy, timeoutSeconds);
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            // Handle not supported on device exception
            _logging.LogEvent(AppLogLevel.Error, GetType().Name + ".GetLocationAsync " + fnsEx.Message);
        }
        catch (FeatureNotEnabledException fneEx)
        {
            // Handle not enabled on device exception
            _logging.LogEvent(AppLogLevel.Error, GetType().Name + ".GetLocationAsync " + fneEx.Message);
        }
        catch (PermissionException pEx)
        {
            _logging.LogException(pEx, true, GetType().Name + ".GetLocationAsync " + pEx.Message, Utils.LoggingExtensions.ExDict(pEx));
            return;
            // Handle permission exception
        }
        catch (Exception ex)
        {
            _logging.LogException(ex, true, GetType().Name + ".GetLocationAsync " + ex.Message, Utils.LoggingExtensions.ExDict(ex));
            return;
            // Unable to get location
        }
    }

    /// <summary>
    /// Reverse-geocodes and formats the first placemark as "Locality, AdminArea". Either part
    /// stands alone when the other is null, and the result is null when both are null or no
    /// placemark returns. Geocoding exceptions are not caught here.
    /// </summary>
    public async Task<string?> GetLocationName(Location location)
    {
        var places = await Geocoding.GetPlacemarksAsync(location);
        var place = places?.FirstOrDefault();
        if (place is not null)
        {
            return place.Locality is not null
                ? place.AdminArea is not null
                    ? place.Locality + ", " + place.AdminArea
                    : place.Locality
                : place.AdminArea;
        }
        return null;
    }

    /// <summary>
    /// Returns the fresh fix, or null when the platform returned none or an exception was caught
    /// and logged.
    /// </summary>
    public async Task<Location?> GetCurrentLocationAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Medium, int timeoutSeconds = 5000)
    {
        try
        {
            Location? newLocation = null;
            // timeoutSeconds is read as milliseconds, so the default of 5000 waits up to 5 seconds.
            var request = new GeolocationRequest(accuracy, TimeSpan.FromMilliseconds(timeoutSeconds));
            await Device.InvokeOnMainThreadAsync(async () => newLocation = await Geolocation.GetLocationAsync(request));
            // A null result keeps the old CurrentLocation rather than clearing it.
            if (newLocation is not null) CurrentLocation = newLocation;
            _logging.LogEvent(AppLogLevel.Info, GetType().Name + ".GetCurrentLocationAsync Location Captured");
            return newLocation;
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            // Handle not supported on device exception
            _logging.LogEvent(AppLogLevel.Error, GetType().Name + ".GetCurrentLocationAsync " + fnsEx.Message, Utils.LoggingExtensions.ExDict(fnsEx));
        }
        catch (FeatureNotEnabledException fneEx)
        {
            // Handle not enabled on device exception
            _logging.LogEvent(AppLogLevel.Error, GetType().Name + ".GetCurrentLocationAsync " + fneEx.Message, Utils.LoggingExtensions.ExDict(fneEx));
        }
        catch (PermissionException pEx)
        {
            _logging.LogException(pEx, GetType().Name + ".GetCurrentLocationAsync " + pEx.Message, Utils.LoggingExtensions.ExDict(pEx));
        }
        catch (Exception ex)
        {
            _logging.LogException(ex, true, GetType().Name + ".GetCurrentLocationAsync " + ex.Message, Utils.LoggingExtensions.ExDict(ex));
        }
        return null;
    }

    /// <summary>
    /// Gives the accuracy limit in meters that decides whether a cached fix is good enough. iOS and
    /// other platforms get different values; for example, High allows 10 m on iOS and 50 m
    /// elsewhere. An undefined enum value throws.
    /// </summary>
    public static double AccuracyMeters(GeolocationAccuracy accuracy) => accuracy switch
    {
        GeolocationAccuracy.Lowest => Device.RuntimePlatform == Device.iOS ? 3000 : 500
        , GeolocationAccuracy.Low => Device.RuntimePlatform == Device.iOS ? 1000 : 500
        , GeolocationAccuracy.Medium or GeolocationAccuracy.Default => Device.RuntimePlatform == Device.iOS ? 100 : 300
        , GeolocationAccuracy.High => Device.RuntimePlatform == Device.iOS ? 10 : 50
        , GeolocationAccuracy.Best => Device.RuntimePlatform == Device.iOS ? 1 : 50
        , _ => throw new ArgumentOutOfRangeException(nameof(accuracy), accuracy, null)
    };
}
