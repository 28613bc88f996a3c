/*
 * Logging contract keyed by AppLogLevel. Events take a message and optionally a string dictionary
 * of properties. Exceptions take an optional message, an optional dictionary and a toString flag,
 * with overloads covering each combination.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace CALDATO.Xamarin.Common.Services
{
    public interface ILogging
    {
        void LogEvent(AppLogLevel level, string message);
        void LogEvent(AppLogLevel level, string message, Dictionary<string, string> dict);
        void LogException(Exception exception, string message = null);
        void LogException(Exception exception, bool toString, string message = null);
        void LogException(Exception exception, string message, Dictionary<string, string> dict);
        void LogException(Exception exception, bool toString, string message, Dictionary<string, string> dict);
    }
}
