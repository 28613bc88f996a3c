// Stand-in for Plugin.Fingerprint, which the registry does not serve: the device's biometric
// sensor. A run sets what is enrolled, whether a screen lock or passcode is set and what the user
// does at the prompt; the sensor answers from that state.
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static FingerprintSensor Sensor { get; } = new FingerprintSensor();

        public static IFingerprint Current => Sensor;
    }

    public class FingerprintSensor : IFingerprint
    {
        /// <summary>The sensor's hardware; None when the device has none.</summary>
        public AuthenticationType Hardware { get; set; } = AuthenticationType.Fingerprint;
        public bool BiometricsEnrolled { get; set; }
        public bool ScreenLockSet { get; set; }
        /// <summary>What the user does at the next prompt.</summary>
        public FingerprintAuthenticationResultStatus UserAction { get; set; } = FingerprintAuthenticationResultStatus.Succeeded;
        /// <summary>Completes when the user acts at the prompt; by default at once.</summary>
        public Task UserActed { get; set; } = Task.CompletedTask;
        public AuthenticationRequestConfiguration LastRequest { get; private set; }

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
            => Task.FromResult((BiometricsEnrolled && Hardware != AuthenticationType.None) || (allowAlternativeAuthentication && ScreenLockSet));

        public Task<AuthenticationType> GetAuthenticationTypeAsync() => Task.FromResult(Hardware);

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            LastRequest = authRequestConfig;
            await UserActed;
            cancellationToken.ThrowIfCancellationRequested();
            return new FingerprintAuthenticationResult { Status = UserAction };
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<AuthenticationType> GetAuthenticationTypeAsync();
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public string CancelTitle { get; set; }
        public string FallbackTitle { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }
}
