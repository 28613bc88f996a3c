using CALDATO.Xamarin.Common.Services;
using CALDATO.Xamarin.Common.StandIns;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xunit;
using Device = Xamarin.Forms.Device;
using DependencyService = Xamarin.Forms.DependencyService;
using Page = Xamarin.Forms.Page;
using ContentPage = Xamarin.Forms.ContentPage;

namespace CALDATO.Xamarin.Common.Tests;

public class LocationTests
{
    private readonly GeoLocationService _service;
    private readonly Page _page = new ContentPage();

    public LocationTests()
    {
        TestApp.Start(_page);
        StandInDevice.Position = new Location(52.52, 13.40) { Accuracy = 20 };
        Analytics.Events.Clear();
        _service = new GeoLocationService();
        // Constructing the service starts work that logs an analytics event. Waiting up to five
        // seconds for it, then clearing requests, events and errors, leaves each test counting
        // only its own calls.
        SpinWait.SpinUntil(() => !Analytics.Events.IsEmpty, 5000);
        StandInDevice.LocationRequests = 0;
        Analytics.Events.Clear();
        Crashes.Errors.Clear();
        // Berlin's place lies 0.02 degrees from the position and Munich's about 4.8, so geocoding
        // names Berlin.
        StandInDevice.Places.Add(new Placemark { Location = new Location(52.5, 13.4), Locality = "Berlin", AdminArea = "Berlin State" });
        StandInDevice.Places.Add(new Placemark { Location = new Location(48.1, 11.6), Locality = "Munich", AdminArea = "Bavaria" });
    }

    [Fact]
    public async Task CurrentPositionIsFoundAndNamed()
    {
        // The work started by the constructor has already set CurrentLocation.
        Assert.Equal(52.52, _service.CurrentLocation?.Latitude);
        var location = await _service.GetCurrentLocationAsync();
        Assert.Equal((52.52, 13.40), (location.Latitude, location.Longitude));
        Assert.Same(location, _service.CurrentLocation);
        Assert.Equal("Berlin, Berlin State", await _service.GetLocationName(location));

        // With no fix to be had, the request gives up after its timeout, given in milliseconds.
        StandInDevice.Position = null;
        var lost = _service.GetCurrentLocationAsync(timeoutSeconds: 300);
        // A 10-second delay bounds the wait, so a timeout read as 300 seconds fails the test
        // instead of stalling it.
        Assert.Same(lost, await Task.WhenAny(lost, Task.Delay(10000)));
        Assert.Null(await lost);
        // The failed request keeps the earlier fix as CurrentLocation.
        Assert.Same(location, _service.CurrentLocation);
    }

    [Fact]
    public async Task PermissionAnswers()
    {
        Assert.True(await _service.VerifyPermissionAsync());

        StandInDevice.LocationPermission = PermissionStatus.Unknown;
        StandInDevice.LocationPermissionAnswer = PermissionStatus.Denied;
        Assert.False(await _service.VerifyPermissionAsync());
        Assert.Equal((1, PermissionStatus.Denied), (StandInDevice.LocationPermissionRequests, StandInDevice.LocationPermission));

        // With Denied already set, the service alerts on the page and opens the settings once.
        Assert.False(await _service.VerifyPermissionAsync());
        Assert.Equal((_page, "Unable to collect evidence"), (FormsPlatform.Alerts.Single().Page, FormsPlatform.Alerts.Single().Title));
        Assert.Equal(1, StandInDevice.SettingsOpened);

        StandInDevice.LocationPermission = PermissionStatus.Restricted;
        Assert.False(await _service.VerifyPermissionAsync());
        // Single over every event since the constructor shows that the Denied paths above logged
        // no analytics event; only Restricted did.
        Assert.Equal("Error: GeoLocationService.VerifyPermissionAsync: PermissionStatus=Restricted", Analytics.Events.Single().Name);
    }

    [Fact]
    public async Task LastKnownFixIsKeptOnlyWhenAccurateAndFresh()
    {
        var fresh = new Location(52.0, 13.0) { Accuracy = 100, Timestamp = DateTimeOffset.UtcNow };
        StandInDevice.LastKnownPosition = fresh;
        // A last known fix that is 100 m accurate and just taken is used as it is, and no fresh
        // request is made.
        await _service.GetLocationAsync();
        Assert.Equal((52.0, 0), (_service.CurrentLocation.Latitude, StandInDevice.LocationRequests));

        StandInDevice.LastKnownPosition = new Location(fresh) { Accuracy = 450 };
        await _service.GetLocationAsync();
        // At 450 m the fix is refused, and a fresh one, 52.52, is taken from Position.
        Assert.Equal((52.52, 1), (_service.CurrentLocation.Latitude, StandInDevice.LocationRequests));

        StandInDevice.LastKnownPosition = new Location(fresh) { Timestamp = DateTimeOffset.UtcNow.AddSeconds(-31) };
        await _service.GetLocationAsync();
        // Age alone decides here: the same 100 m fix taken 31 seconds ago is refused too.
        Assert.Equal(2, StandInDevice.LocationRequests);
    }

    [Fact]
    public async Task LocationOffOrRefusedIsLoggedAndTheServiceStaysUsable()
    {
        StandInDevice.LastKnownPosition = StandInDevice.Position;
        StandInDevice.LocationServicesOn = false;
        await _service.GetLocationAsync();
        Assert.Null(await _service.GetCurrentLocationAsync());
        Assert.All(Analytics.Events, e => Assert.StartsWith("Error: GeoLocationService.", e.Name));
        // With services off, each call logs one analytics error and no crash error, as the later
        // Single over Crashes.Errors shows.
        Assert.Equal(2, Analytics.Events.Count);

        StandInDevice.LocationServicesOn = true;
        StandInDevice.LocationPermission = PermissionStatus.Denied;
        await _service.GetLocationAsync();
        Assert.IsType<PermissionException>(Assert.Single(Crashes.Errors).Exception);

        StandInDevice.LocationPermission = PermissionStatus.Granted;
        Assert.NotNull(await _service.GetCurrentLocationAsync());
    }

    [Fact]
    public void AccuracyDependsOnThePlatform()
    {
        Assert.Equal(300, GeoLocationService.AccuracyMeters(GeolocationAccuracy.Medium));
        // Restarting the app as iOS changes the mapping: Medium means 300 m on Android but 100 m
        // on iOS.
        TestApp.Start(runtimePlatform: Device.iOS);
        Assert.Equal(100, GeoLocationService.AccuracyMeters(GeolocationAccuracy.Medium));
        Assert.Equal(1, GeoLocationService.AccuracyMeters(GeolocationAccuracy.Best));
    }
}

public class BiometricTests
{
    private readonly FingerprintSensor _sensor = CrossFingerprint.Sensor;
    private readonly Page _page = new ContentPage();

    public BiometricTests()
    {
        TestApp.Start(_page);
        _sensor.Hardware = AuthenticationType.Fingerprint;
        _sensor.BiometricsEnrolled = _sensor.ScreenLockSet = false;
        _sensor.UserAction = FingerprintAuthenticationResultStatus.Succeeded;
    }

    [Fact]
    public async Task AuthenticationPromptsTheSensorAndReturnsItsResult()
    {
        var result = await BiometricAuthenticator.AuthenticateAsync("Sign in", "to continue");
        Assert.True(result.Authenticated);
        // Without the optional arguments, the prompt offers Cancel, a Use Pin fallback and
        // alternative authentication.
        Assert.Equal(("Sign in", "to continue", "Cancel", "Use Pin", true), (_sensor.LastRequest.Title, _sensor.LastRequest.Reason,
            _sensor.LastRequest.CancelTitle, _sensor.LastRequest.FallbackTitle, _sensor.LastRequest.AllowAlternativeAuthentication));
    }

    [Fact]
    public async Task AuthenticationHoldsTheExclusiveOperation()
    {
        var user = new TaskCompletionSource();
        // The sensor's answer waits on this task, which holds the prompt open until the test
        // completes it.
        _sensor.UserActed = user.Task;
        _sensor.UserAction = FingerprintAuthenticationResultStatus.Canceled;
        try
        {
            var prompt = BiometricAuthenticator.AuthenticateAsync("T", "R", allowAlternativeAuthentication: false);
            var concurrent = DependencyService.Get<IExclusiveOperationService>().ConcurrentOperationAsync().AsTask();
            await Task.Delay(50);
            // While the prompt is open, a second exclusive operation must not start.
            Assert.False(concurrent.IsCompleted);
            user.SetResult();
            Assert.Equal(FingerprintAuthenticationResultStatus.Canceled, (await prompt).Status);
            (await concurrent).Dispose();
            // Turning off alternative authentication leaves no fallback title.
            Assert.Null(_sensor.LastRequest.FallbackTitle);
        }
        finally { _sensor.UserActed = Task.CompletedTask; }
    }

    [Fact]
    public async Task BasicSecurityNeedsAScreenLockOrPasscode()
    {
        _sensor.ScreenLockSet = true;
        Assert.True(await BiometricAuthenticator.VerifyBasicSecurity(_page));
        // With false as the second argument, the check gives false and an alert even though a
        // screen lock is set, on either platform.
        Assert.False(await BiometricAuthenticator.VerifyBasicSecurity(_page, false));
        StandInDevice.Platform = DevicePlatform.iOS;
        Assert.False(await BiometricAuthenticator.VerifyBasicSecurity(_page, false));
        // Only the two false calls alerted; the first call returned true and left no alert.
        Assert.Equal(new[] { "Insufficient Security", "Insufficient Security" }, FormsPlatform.Alerts.Select(a => a.Title));
        Assert.Contains("This Phone does not have any security configured", FormsPlatform.Alerts[0].Message);
        Assert.Contains("screen lock", FormsPlatform.Alerts[0].Message);
        Assert.Contains("passcode", FormsPlatform.Alerts[1].Message);
    }

    [Fact]
    public async Task BiometricSecurityAlertsFitTheTypeAndPlatform()
    {
        _sensor.BiometricsEnrolled = true;
        Assert.True(await BiometricAuthenticator.VerifyBiometricSecurity(_page));
        _sensor.BiometricsEnrolled = false;
        foreach (var platform in new[] { DevicePlatform.Android, DevicePlatform.iOS })
        {
            StandInDevice.Platform = platform;
            foreach (var type in new[] { AuthenticationType.Fingerprint, AuthenticationType.Face, AuthenticationType.None })
            {
                _sensor.Hardware = type;
                // Alerts arrive in loop order at indexes 0 to 5: Android fingerprint, face and
                // none, then iOS fingerprint, face and none.
                Assert.False(await BiometricAuthenticator.VerifyBiometricSecurity(_page, false));
            }
        }
        Assert.Equal(6, FormsPlatform.Alerts.Count);
        Assert.Contains("fingerprint security", FormsPlatform.Alerts[0].Message);
        Assert.Contains("face id", FormsPlatform.Alerts[1].Message);
        Assert.Contains("Touch Id", FormsPlatform.Alerts[3].Message);
        Assert.Contains("Face Id must be configured", FormsPlatform.Alerts[4].Message);
        Assert.Equal("Insufficient Security", FormsPlatform.Alerts[5].Title);

        // With true as the second argument, and later with a null page, the check still fails but
        // adds no alert, so the count stays at 6.
        Assert.False(await BiometricAuthenticator.VerifyBiometricSecurity(_page, true));
        _sensor.Hardware = AuthenticationType.Face;
        Assert.False(await BiometricAuthenticator.VerifyBiometricSecurity(null, false));
        Assert.Equal(6, FormsPlatform.Alerts.Count);
    }
}
