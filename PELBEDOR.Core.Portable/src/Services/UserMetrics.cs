/*
 * Sends usage events, page visits, time spent and handled exceptions to App Center Analytics and
 * Crashes. Constructing an instance calls Init, which starts App Center and tags reports with the
 * app's version, build and bundle identifier, kept in static fields shared by all instances. Every
 * event goes through TrackType, which files one caption-value pair under the Page or Usage event
 * name.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace PELBEDOR.Core.Portable.Services {
    public class UserMetrics : IUserMetrics {

        private const string ROOT_ITEM_DEVICE = "Device";
        private const string ROOT_ITEM_PAGE = "Page";
        private const string ROOT_ITEM_USAGE = "Usage";

        private static string buildNumber;
        private static string bundleIdentifier;
        private static string version;

        public UserMetrics(IDeviceSecurityService deviceInformation) {
            Init(deviceInformation.BuildVersion, deviceInformation.BuildNumber, deviceInformation.BundleIdentifier);
        }

        public void TrackException(Exception exception, Dictionary<string, string> dict = null) {
            if (exception == null) {
                return;
            }

            Crashes.TrackError(exception, dict);
        }

        public void TrackVisitPage(Type pageType) {
            TrackType(ROOT_ITEM_PAGE, "Page Visit", pageType.Name);
        }

        public void TrackUsage(string message) {
            if (string.IsNullOrEmpty(message)) {
                return;
            }

            TrackType(ROOT_ITEM_USAGE, "Events", message);
        }

        /// <summary>
        /// Unlike the one-argument overload, the caller picks the caption; TrackType later drops
        /// the event if the caption is empty.
        /// </summary>
        public void TrackUsage(string caption, string message) {
            if (string.IsNullOrEmpty(message)) {
                return;
            }

            TrackType(ROOT_ITEM_USAGE, caption, message);
        }

        /// <summary>
        /// The duration is sent as a coarse bucket, not a number: 45000 ms is 45 s and falls in
        /// "&lt;60s".
        /// </summary>
        public void TrackTimeOn(string identifier, TimeSpan duration) {
            if (string.IsNullOrEmpty(identifier)) {
                return;
            }

            TrackType(ROOT_ITEM_PAGE, identifier, GetDurationCategory(duration.TotalMilliseconds));
        }

        /// <summary>
        /// Each bound is exclusive, so exactly 2 s gives "&lt;10s" and exactly 600 s gives
        /// "&gt;10min"; negative values land in "&lt;2s".
        /// </summary>
        private static string GetDurationCategory(double ms) {
            var durationCategory = "";
            var seconds = ms / 1000;

            if (seconds < 2) {
                durationCategory = "<2s";
            } else if (seconds < 10) {
                durationCategory = "<10s";
            } else if (seconds < 30) {
                durationCategory = "<30s";
            } else if (seconds < 60) {
                durationCategory = "<60s";
            } else if (seconds < 120) {
                durationCategory = "<2min";
            } else if (seconds < 300) {
                durationCategory = "<5min";
            } else if (seconds < 600) {
                durationCategory = "<10min";
            } else {
                durationCategory = ">10min";
            }

            return durationCategory;
        }

        /// <summary>
        /// Does nothing when analytics is disabled or any of the three strings is empty. Because it
        /// is async void, callers return before the check finishes and never learn its outcome.
        /// </summary>
        private static async void TrackType(string eventName, string caption, string values) {
            if (!await Analytics.IsEnabledAsync()) {
                return;
            }

            if (string.IsNullOrEmpty(eventName) || string.IsNullOrEmpty(caption) || string.IsNullOrEmpty(values)) {
                return;
            }

            Analytics.TrackEvent(eventName, new Dictionary<string, string> { { caption, values } });
        }

        /// <summary>
        /// Runs on every construction and overwrites the static values each time.
        /// </summary>
        public void Init(string appVersion, string appBuildNumber, string appBundleIdentifier) {
            version = appVersion;
            buildNumber = appBuildNumber;
            bundleIdentifier = appBundleIdentifier;

            AppCenter.Start("ios=YOUR_IOS_APP_SECRET; android=YOUR_ANDROID_APP_SECRET;", typeof(Analytics), typeof(Crashes));

            AppCenter.LogLevel = LogLevel.Verbose;

            CustomProperties properties = new CustomProperties();
            properties.Set("BundleIdentifier", bundleIdentifier).Set("Version", version).Set("Build", buildNumber);

            AppCenter.SetCustomProperties(properties);
            // Crash reports are sent without asking the user for confirmation.
            Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);
        }
    }
}
