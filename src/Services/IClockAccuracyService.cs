/*
 * Reports the device time delta in milliseconds against an external time source, the sample time
 * and age, a background count, and awaited or unawaited checks.
 */
using System;
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Services
{
    public interface IClockAccuracyService
    {
        DateTime LastSampleTime { get; }
        long DeviceTimeDeltaMs { get; }
        long SecsSinceSample { get; }
        int BackgroundCount { get; }
        string ExternalTimeSource { get; }
        Task CheckExternalTimeAsync();
        void CheckExternalTimeFireAndForget();
        void OnSleep();
    }
}
