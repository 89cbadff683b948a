/*
 * Declares a usage tracking contract: initialization with app version, build number and bundle
 * identifier, and tracking of exceptions with optional properties, durations, usage messages and
 * page visits.
 */
using System;
using System.Collections.Generic;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IUserMetrics
    {
        void Init(string appVersion, string appBuildNumber, string appBundleIdentifier);

        void TrackException(Exception exception, Dictionary<string, string> dict = null);

        void TrackTimeOn(string identifier, TimeSpan duration);

        void TrackUsage(string message);

        void TrackUsage(string caption, string message);

        void TrackVisitPage(Type pageType);
    }
}
