// Stand-in platform build of Xamarin.Essentials for this machine, which has no phone. It holds the
// types and members the library calls, with the served package's signatures, over one device
// whose state a run sets in StandInDevice.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>The state of the one device behind this build; a run sets it.</summary>
    public static class StandInDevice
    {
        public static DeviceType DeviceType { get; set; }
        public static DevicePlatform Platform { get; set; }
        public static DeviceIdiom Idiom { get; set; }

        /// <summary>What the location permission answers now, and what it answers when requested.</summary>
        public static PermissionStatus LocationPermission { get; set; }
        public static PermissionStatus LocationPermissionAnswer { get; set; }
        public static int LocationPermissionRequests { get; set; }

        public static bool LocationServicesOn { get; set; }
        /// <summary>The device's position: the fix it takes when asked; null when it has none.</summary>
        public static Location Position { get; set; }
        /// <summary>The fix it took last, given without asking; null when it has none.</summary>
        public static Location LastKnownPosition { get; set; }
        public static int LocationRequests { get; set; }

        public static int SettingsOpened { get; set; }

        /// <summary>The places geocoding knows; the nearest to the location asked is answered.</summary>
        public static List<Placemark> Places { get; } = new List<Placemark>();

        static StandInDevice() => Reset();

        /// <summary>Back to a physical Android phone with location on and granted, and no position or places.</summary>
        public static void Reset()
        {
            DeviceType = DeviceType.Physical;
            Platform = DevicePlatform.Android;
            Idiom = DeviceIdiom.Phone;
            LocationPermission = LocationPermissionAnswer = PermissionStatus.Granted;
            LocationServicesOn = true;
            Position = LastKnownPosition = null;
            LocationPermissionRequests = LocationRequests = SettingsOpened = 0;
            Places.Clear();
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _devicePlatform;

        private DevicePlatform(string devicePlatform) => _devicePlatform = devicePlatform;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _devicePlatform == other._devicePlatform;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _devicePlatform?.GetHashCode() ?? 0;
        public override string ToString() => _devicePlatform ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string _deviceIdiom;

        private DeviceIdiom(string deviceIdiom) => _deviceIdiom = deviceIdiom;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public bool Equals(DeviceIdiom other) => _deviceIdiom == other._deviceIdiom;
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _deviceIdiom?.GetHashCode() ?? 0;
        public override string ToString() => _deviceIdiom ?? string.Empty;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => StandInDevice.Platform;
        public static DeviceIdiom Idiom => StandInDevice.Idiom;
        public static DeviceType DeviceType => StandInDevice.DeviceType;
    }

    /// <summary>The running app's own version, from its entry assembly; this is its first launch.</summary>
    public static class VersionTracking
    {
        private static Version AppVersion => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version;

        public static string CurrentVersion => $"{AppVersion.Major}.{AppVersion.Minor}.{AppVersion.Build}";
        public static string CurrentBuild => AppVersion.Revision.ToString();
        public static string PreviousVersion => null;
        public static string PreviousBuild => null;
        public static bool IsFirstLaunchForCurrentVersion => true;
        public static bool IsFirstLaunchForCurrentBuild => true;
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => StandInDevice.SettingsOpened++;
    }

    public static class MainThread
    {
        /// <summary>This machine's main thread is whichever thread calls.</summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
    }
}
