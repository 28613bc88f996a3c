/*
 * Log levels run from Verbose to Fatal, then None; app state offers async Init, an install Guid
 * and a settable log level.
 */
using System;
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Services
{
    public enum AppLogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        None
    }

    public interface IAppState
    {
        Task Init();
        Guid GetInstallId();
        AppLogLevel GetAppLogLevel();
        void SetAppLogLevel(AppLogLevel level);
    }
}
