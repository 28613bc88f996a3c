/*
 * Checks whether the device has the security the app needs, and runs the authentication dialog,
 * both through the cross-platform fingerprint plugin. The two Verify methods each ask the plugin
 * whether authentication is available. When it is not, they warn the user on the given page and
 * return false. AuthenticateAsync builds the dialog configuration and shows it while holding the
 * lock returned by IExclusiveOperationService.ExclusiveOperationAsync.
 */
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Services {
    /// <summary>
    /// Keeps no state: every member is static and reads device state from CrossFingerprint and
    /// DeviceInfo on each call.
    /// </summary>
    public static class BiometricAuthenticator {

        /// <summary>
        /// Returns the plugin's availability result, with allowAlternativeAuthentication passed
        /// straight to that check. On false it shows one platform-specific alert and waits for it
        /// to be dismissed before returning. Unlike VerifyBiometricSecurity, it calls DisplayAlert
        /// on page without a null check.
        /// </summary>
        public static async Task<bool> VerifyBasicSecurity(Page page, bool allowAlternativeAuthentication = true)
        {
            // Do we have any security established?
            var available = await CrossFingerprint.Current.IsAvailableAsync(allowAlternativeAuthentication);
            if (!available)
            {
                var deviceType = DeviceInfo.Idiom;
                // The Android and non-Android alerts differ only in the settings path they tell
                // the user to open.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                    // android devices do not have Touch Id or Face Id keys ready, just normal passcode functions
                    await page.DisplayAlert("Insufficient Security", $"This {deviceType} does not have any security configured.  " +
                        "At minimum you must configure a screen lock from \"Settings -> Security\" prior to using this application.", "Ok");
                else
                    await page.DisplayAlert("Insufficient Security", $"This {deviceType} does not have any security configured.  " +
                        "At minimum you must configure a passcode from \"Settings -> Touch ID & Passcode\" to using this application.", "Ok");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same availability check as VerifyBasicSecurity. On false it asks the plugin
        /// which authentication type the hardware offers and picks the alert from that type and the
        /// platform. A null page skips every alert, so the method returns false silently.
        /// </summary>
        public static async Task<bool> VerifyBiometricSecurity(Page page, bool allowAlternativeAuthentication = true)
        {
            // Do we have any security established?
            var available = await CrossFingerprint.Current.IsAvailableAsync(allowAlternativeAuthentication);
            if (!available)
            {
                var deviceType = DeviceInfo.Idiom;
                var authType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                if (page != null)
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                        switch (authType)
                        {
                            // With no biometric type reported, the user is warned only when
                            // alternative authentication is not allowed. Otherwise the method
                            // returns false with no message.
                            case AuthenticationType.None:
                                if (!allowAlternativeAuthentication)
                                    await page.DisplayAlert("Insufficient Security", $"This {deviceType} does not support biometric authentication.  " +
                                        "This app cannot be used.", "Ok");
                                break;
                            case AuthenticationType.Fingerprint:
                                await page.DisplayAlert("Security Notification", $"This {deviceType} does not have biometric security configured.  You must set up fingerprint security in order to continue.", "Ok");
                                break;
                            case AuthenticationType.Face:
                                await page.DisplayAlert("Security Notification", $"This {deviceType} does not have biometric security configured.  You must set up face id in order to continue.", "Ok");
                                break;
                            default:
                                // An AuthenticationType value other than these three throws
                                // instead of returning false.
                                throw new ArgumentOutOfRangeException();
                        }
                    else
                        switch (authType)
                        {
                            case AuthenticationType.None:
                                if (!allowAlternativeAuthentication)
                                    await page.DisplayAlert("Insufficient Security", $"This {deviceType} does not support biometric authentication.  " +
                                        "This app cannot be used.", "Ok");
                                break;
                            case AuthenticationType.Fingerprint:
                                // At this point the usage of biometrics varies for each platform and future OS updates
                                await page.DisplayAlert("Security Notification", $"This {deviceType} does not have biometric security configured.  You must set up Touch Id in order to continue.", "Ok");
                                break;
                            case AuthenticationType.Face:
                                // Off Android, the message names two causes: Face ID not set up,
                                // or Face ID not allowed in the app's own settings.
                                await page.DisplayAlert("Security Notification", $"This {deviceType} does not have biometric security configured or it has not been allowed for this app.  " +
                                    "Face Id must be configured and allowed in this app's settings in order to continue.", "Ok");
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the plugin's result unchanged. FallbackTitle is set to null whenever alternative
        /// authentication is off. No cancellation token is passed, so the dialog ends only through
        /// the user or the system.
        /// </summary>
        public static async Task<FingerprintAuthenticationResult> AuthenticateAsync(string title, string reason,
            string cancelTitle = "Cancel", string fallbackTitle = "Use Pin", bool allowAlternativeAuthentication = true)
        {
            var dialogConfig = new AuthenticationRequestConfiguration(title, reason)
            {
                CancelTitle = cancelTitle,
                FallbackTitle = allowAlternativeAuthentication ? fallbackTitle : null,
                AllowAlternativeAuthentication = allowAlternativeAuthentication
            };

            var exclusiveOperationService = DependencyService.Get<IExclusiveOperationService>();
            // The releaser is disposed only after the plugin's call completes, so the exclusive
            // operation is held for as long as the dialog is up.
            using (var releaser = await exclusiveOperationService.ExclusiveOperationAsync())
            {
                return await CrossFingerprint.Current.AuthenticateAsync(dialogConfig, default);
            }
        }
    }
}
