/*
 * Sends events and errors to App Center Analytics and Crashes, which the static constructor starts
 * once, and echoes them to the console when a debugger is attached. Events are filtered by the
 * app's configured log level, and nothing is sent from the test cloud or from a virtual device.
 * The LogException overloads funnel into the four-argument one, which enriches the property
 * dictionary before reporting.
 */
namespace CALDATO.Xamarin.Common.Services;

public class Logging : ILogging
{
    private IAppState _appState;

    /// <summary>
    /// Starts AppCenter once, before the first event, with this library's per-platform keys.
    /// </summary>
    static Logging()
    {
        Microsoft.AppCenter.AppCenter.Start($"android={CommonConstants.AppCenterAndroid};ios={CommonConstants.AppCenteriOS};uwp={CommonConstants.AppCenterUWP}",
            typeof(Analytics.Analytics), typeof(Crashes.Crashes));
    }

    public Logging()
    {
        _appState = DependencyService.Get<IAppState>();
    }

    public void LogEvent(AppLogLevel level, string message)
    {
        // The event is sent only at or above the configured level and never from the test cloud,
        // an emulator or a simulator.
        if (_appState.GetAppLogLevel() <= level && !IsOnTestCloud() && !IsEmulatorOrSimulator())
        {
            Analytics.Analytics.TrackEvent($"{level}: {message}");
            // Here the console echo happens only when the event was sent; the dictionary overload
            // below echoes even when the event is filtered out.
            if (Debugger.IsAttached) Console.WriteLine($"EVENT - {level}: {message}");
        }
    }

    public void LogEvent(AppLogLevel level, string message, Dictionary<string, string> dict)
    {
        if (_appState.GetAppLogLevel() <= level && !IsOnTestCloud() && !IsEmulatorOrSimulator())
        {
            // The caller's dictionary is changed; TryAdd keeps an "InstallId" it already holds.
            dict.TryAdd("InstallId", _appState.GetInstallId().ToString());
            Analytics.Analytics.TrackEvent($"{level}: {message}", dict);
        }
        if (Debugger.IsAttached)
        {
            Console.WriteLine($"EVENT - {level}: {message}");
            foreach (var (key, value) in dict) Console.WriteLine("   " + key + " = " + value);
        }
    }

    public void LogException(Exception exception, string? message = default)
    {
        // These two overloads skip virtual devices entirely, console echo included, whereas the
        // dictionary overloads still echo under a debugger.
        if (!IsEmulatorOrSimulator())
        {
            LogException(exception, false, message, new Dictionary<string, string>());
        }
    }

    public void LogException(Exception exception, bool toString, string? message = default)
    {
        if (!IsEmulatorOrSimulator())
        {
            LogException(exception, toString, message, new Dictionary<string, string>());
        }
    }

    public void LogException(Exception exception, string? message, Dictionary<string, string> dict)
    {
        LogException(exception, false, message, dict);
    }

    public void LogException(Exception exception, bool toString, string? message, Dictionary<string, string> dict)
    {
        if (!IsOnTestCloud() && !IsEmulatorOrSimulator())
        {
            // TryAdd keeps any value the caller already put under the same key; the caller's
            // dictionary is changed and then shared by the crash report and the analytics event.
            dict.TryAdd("InstallId", _appState.GetInstallId().ToString());
            if (exception.InnerException != null)
            {
                dict.TryAdd("InnerExceptionMessage", exception.InnerException.Message);
                dict.TryAdd("InnerExceptionStackTrace", exception.InnerException.StackTrace!);
            }
            if (!string.IsNullOrEmpty(message)) dict.TryAdd("Message", message);
            Crashes.Crashes.TrackError(exception, dict);
            // The event title uses the message when one is given, otherwise the exception's own
            // message, and its level is always Error.
            if (!string.IsNullOrEmpty(message))
                Analytics.Analytics.TrackEvent($"{AppLogLevel.Error}: {message}", dict);
            else
                Analytics.Analytics.TrackEvent($"{AppLogLevel.Error}: {exception.Message}", dict);
        }
        if (Debugger.IsAttached)
        {
            Console.WriteLine("EVENT - Error: " + exception.Message);
            // toString adds the full exception text, stack trace included, to the console echo
            // only; it does not change what is sent.
            if (toString)
            {
                Console.WriteLine("   " + exception.ToString());
                if (exception.InnerException != null)
                {
                    Console.WriteLine("   Inner Exception: " + exception.InnerException.ToString());
                }
            }
            if (!string.IsNullOrEmpty(message)) Console.WriteLine("   " + message);
            foreach (var (key, value) in dict) Console.WriteLine("   " + key + " = " + value);
        }
    }

    private bool IsEmulatorOrSimulator()
    {
        return (DeviceInfo.DeviceType == DeviceType.Virtual);
    }

    private bool IsOnTestCloud()
    {
        var testCloud = Environment.GetEnvironmentVariable("XAMARIN_TEST_CLOUD");
        // Only the exact value "1" counts; an unset variable or any other value means not on the
        // test cloud.
        return testCloud is not null && testCloud.Equals("1");
    }
}
