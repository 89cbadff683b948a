// Stand-in for Android's package manager (Mono.Android: Android.Content.PM): the app's own package info from the stand-in's settings, permission results and manifest enums.
using System;

namespace Android.Content.PM
{
    /// <summary>
    /// Answers for the installed app's package.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The app's package info; throws <see cref="NameNotFoundException"/> for another package.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Android.Host.AndroidSystem.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo
            {
                PackageName = packageName,
                VersionCode = Android.Host.AndroidSystem.VersionCode,
                VersionName = Android.Host.AndroidSystem.VersionName
            };
        }

        public Permission CheckPermission(string permName, string packageName) => Android.Host.AndroidSystem.CheckPermission(permName);

        /// <summary>Thrown for a package that is not installed.</summary>
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    /// <summary>A package's version and name.</summary>
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public int VersionCode { get; set; }

        public string VersionName { get; set; }

        public long LongVersionCode => VersionCode;
    }

    /// <summary>What GetPackageInfo includes.</summary>
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
        Permissions = 4096
    }

    /// <summary>A permission's state.</summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    /// <summary>Configuration changes an activity handles itself.</summary>
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Locale = 4,
        Touchscreen = 8,
        Keyboard = 16,
        KeyboardHidden = 32,
        Navigation = 64,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Density = 4096,
        LayoutDirection = 8192,
        FontScale = 1073741824
    }

    /// <summary>An activity's screen orientation.</summary>
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        FullSensor = 10,
        Locked = 14
    }
}
