/*
 * Measures how far the device clock is from an external time service, and counts sleeps since the
 * last good reading. CheckExternalTimeAsync fetches the service's JSON and parses it with
 * WorldTimeResponse. On success it stores the service's UTC time and the device-minus-service
 * offset, and resets the sleep count. On a timeout, a network error or a non-success status, the
 * previous values are kept. Callers read these values and SecsSinceSample to judge how stale and
 * how far off the clock is.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using CALDATO.Xamarin.Common.Model;
using CALDATO.Xamarin.Common.Utils;

using DependencyService = Xamarin.Forms.DependencyService;

namespace CALDATO.Xamarin.Common.Services {

    /// <summary>
    /// Used in airplane mode scenarios to check the accuracy of the app's clock
    /// </summary>
    public class ClockAccuracyService : IClockAccuracyService {

        protected readonly ILogging _logging;
        protected readonly IExclusiveOperationService _exclusiveOperationService;

        /// <summary>
        /// The world time API's address; a setting, so that a run can point it elsewhere.
        /// </summary>
        public static string TimeUrl { get; set; } = "https://worldtimeapi.org/api/ip";

        private DateTime _lastSampleTime;
        public DateTime LastSampleTime {
            get => _lastSampleTime;
            private set => _lastSampleTime = value;
        }

        /// <summary>
        /// Device UTC minus service UTC at the moment the reply is parsed, in milliseconds;
        /// positive means the device is ahead. For example, a device at 12:00:05.000 and a service
        /// at 12:00:03.500 give 1500.
        /// </summary>
        private long _deviceTimeDeltaMs;
        public long DeviceTimeDeltaMs {
            get => _deviceTimeDeltaMs;
            private set => _deviceTimeDeltaMs = value;
        }

        int _backgroundCount;
        public int BackgroundCount {
            get => _backgroundCount;
            private set => _backgroundCount = value;
        }

        public ClockAccuracyService() {
            _logging = DependencyService.Get<ILogging>();
            _exclusiveOperationService = DependencyService.Get<IExclusiveOperationService>();
        }

        /// <summary>
        /// Whole seconds, rounded by Convert.ToInt64, from the stored service time to the device's
        /// current UTC. Before any successful sample it counts from DateTime.MinValue, so it is
        /// very large.
        /// </summary>
        public long SecsSinceSample => Convert.ToInt64(DateTime.UtcNow.Subtract(_lastSampleTime).TotalSeconds);

        public string ExternalTimeSource => "worldtimeapi.org";

        public async Task CheckExternalTimeAsync(){

            var client = new HttpClient();

#pragma warning disable CA1835
            HttpResponseMessage response;
            try {
                var timer = Stopwatch.StartNew();
                try {
                    // Only the HTTP request runs inside the concurrent-operation scope. The scope
                    // is released once the response arrives, before the body is read.
                    using (await _exclusiveOperationService.ConcurrentOperationAsync())
                        response = await client.GetAsync(TimeUrl);
                } catch (TaskCanceledException tce) {
                    _logging.LogException(tce, $"{GetType().Name}.CheckExternalTimeAsync call" +
                        $" canceled after {timer.ElapsedMilliseconds}ms", tce.ExDict(TimeUrl, null, timer));
                    return;
                } catch (HttpRequestException hre) {
                    _logging.LogException(hre, $"{GetType().Name}.CheckExternalTimeAsync had http" +
                        $" request exception after {timer.ElapsedMilliseconds}ms", hre.ExDict(TimeUrl, null, timer));
                    return;
                }
#pragma warning restore CA1835
                // A non-success status is neither logged nor recorded.
                if (response.IsSuccessStatusCode){
                    var responseText = await response.Content.ReadAsStringAsync();
                    var worldTime = WorldTimeResponse.FromJson(responseText);
                    _lastSampleTime = worldTime.UtcDatetime.DateTime;
                    _deviceTimeDeltaMs = Convert.ToInt64(DateTime.UtcNow.Subtract(_lastSampleTime).TotalMilliseconds);
                    _backgroundCount = 0;
                    _logging.LogEvent(AppLogLevel.Debug, $"{GetType().Name}.CheckExternalTimeAsync success");
                }
            } finally {
                ((IDisposable)client)?.Dispose();
            }
        }

        public void CheckExternalTimeFireAndForget() {
#pragma warning disable 4014
            // Not awaited, so the caller returns at once and never sees any exception the check
            // throws.
            Task.Run(CheckExternalTimeAsync);
#pragma warning restore 4014
        }

        /// <summary>
        /// Counts sleeps since the last successful sample; a successful check resets it to zero.
        /// </summary>
        public void OnSleep() => _backgroundCount++;

    }
}
