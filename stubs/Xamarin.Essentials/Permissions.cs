// Stand-in platform build of Xamarin.Essentials: permissions and exceptions, with the served
// package's signatures.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() => throw new FeatureNotSupportedException();
            public override Task<PermissionStatus> RequestAsync() => throw new FeatureNotSupportedException();
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(StandInDevice.LocationPermission);

            /// <summary>The user answers; the answer is kept as the permission's status.</summary>
            public override Task<PermissionStatus> RequestAsync()
            {
                StandInDevice.LocationPermissionRequests++;
                // No dialog is shown here, unlike Xamarin.Essentials, which asks the user through
                // the operating system.
                StandInDevice.LocationPermission = StandInDevice.LocationPermissionAnswer;
                return Task.FromResult(StandInDevice.LocationPermission);
            }
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
        public FeatureNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() { }
        public FeatureNotEnabledException(string message) : base(message) { }
        public FeatureNotEnabledException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
