/*
 * Builds string dictionaries of diagnostic details for an exception: its type, a UTC timestamp,
 * current and previous app version and build from version tracking, optional request details, the
 * caller's location from the caller-info attributes, and the first inner exception's message and
 * stack trace. Include appends extra key/value pairs to such a dictionary and returns the same
 * instance, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

// ReSharper disable ExplicitCallerInfoArgument

namespace CALDATO.Xamarin.Common.Utils
{
    public static class LoggingExtensions
    {
        public static Dictionary<string, string> ExDict(this Exception ex, string url = null, string body = null,
            Stopwatch stopwatch = null, bool? retry = null,
            [CallerMemberName] string callingMethod = "",
            [CallerFilePath] string callingFilePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            var dict = new Dictionary<string, string>
            {
                { "ExType", ex.GetType().Name },
                { "Timestamp", DateTime.UtcNow.ToString("o") },
                { "App Version", $"{VersionTracking.CurrentVersion} (build {VersionTracking.CurrentBuild})" },
                { "Previous Version", $"{VersionTracking.PreviousVersion} (build {VersionTracking.PreviousBuild})" },
                { "First Time On", $"Version:{VersionTracking.IsFirstLaunchForCurrentVersion}, Build:{VersionTracking.IsFirstLaunchForCurrentBuild}" }

            };
            if (url != null)
                dict.TryAdd("URL", url);
            if (body != null)
                dict.TryAdd("Body", body);
            if (stopwatch != null)
                dict.TryAdd("Elapsed Time", $"{stopwatch.ElapsedMilliseconds}ms");
            if (retry.HasValue)
                dict.TryAdd("Retry", retry.ToString());
            if (callingMethod != "")
                dict.TryAdd("Calling Method", callingMethod);
            if (callingFilePath != "")
                dict.TryAdd("Calling File", callingFilePath);
            if (lineNumber != 0)
                dict.TryAdd("Calling Line Number", lineNumber.ToString());
            
            // Only the direct inner exception is recorded; deeper nesting is not walked.
            if (ex.InnerException != null)
            {
                dict.TryAdd("InnerExceptionMessage", ex.InnerException.Message);
                dict.TryAdd("InnerExceptionStackTrace", ex.InnerException.StackTrace);
            }

            return dict;
        }

        public static Dictionary<string, string> Include(this Dictionary<string, string> dict, params string[] keysAndValues)
        {
            // Reads consecutive arguments as pairs; a trailing unpaired key is ignored, e.g. five
            // arguments add two pairs, and a key already present keeps its value.
            for (var i = 0; i < keysAndValues.Length - 1; i += 2)
                    dict.TryAdd(keysAndValues[i], keysAndValues[i + 1]);
            return dict;
        }
    }
}
