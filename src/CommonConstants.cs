/*
 * Internal string constants for App Center, one each for Android, iOS and UWP.
 */
namespace CALDATO.Xamarin.Common
{
    public static class CommonConstants
    {
        internal const string AppCenterAndroid = "AC_ANDROID";
        internal const string AppCenteriOS = "AC_IOS";
        internal const string AppCenterUWP = "AC_UWP";
    }
}
