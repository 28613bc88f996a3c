// Stand-in for Microsoft.AppCenter (Analytics and Crashes), which the registry does not serve. It
// keeps every tracked event and error in memory for a run to read, and, as the service does, drops
// them until AppCenter.Start has been called with the service.
using System.Collections.Concurrent;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly ConcurrentDictionary<Type, bool> _started = new ConcurrentDictionary<Type, bool>();

        public static string AppSecret { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            foreach (var service in services) _started[service] = true;
        }

        internal static bool IsStarted(Type service) => _started.ContainsKey(service);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static ConcurrentQueue<(string Name, IDictionary<string, string> Properties)> Events { get; } =
            new ConcurrentQueue<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (AppCenter.IsStarted(typeof(Analytics)))
                Events.Enqueue((name, properties == null ? null : new Dictionary<string, string>(properties)));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static ConcurrentQueue<(Exception Exception, IDictionary<string, string> Properties)> Errors { get; } =
            new ConcurrentQueue<(Exception, IDictionary<string, string>)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (AppCenter.IsStarted(typeof(Crashes)))
                Errors.Enqueue((exception, properties == null ? null : new Dictionary<string, string>(properties)));
        }
    }
}
