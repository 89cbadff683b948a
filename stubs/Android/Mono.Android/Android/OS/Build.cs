// Stand-in for Android's Build (Mono.Android: Android.OS.Build): the running Android version, settable by the host.
namespace Android.OS
{
    /// <summary>
    /// Facts about the device's build.
    /// </summary>
    public static class Build
    {
        public static string Manufacturer { get; set; } = "StandIn";

        public static string Model { get; set; } = "Host";

        /// <summary>The running Android version.</summary>
        public static class VERSION
        {
            /// <summary>The API level; the host sets it (default Android 10).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;

            public static string Release => ((int)SdkInt).ToString();
        }
    }

    /// <summary>API levels.</summary>
    public enum BuildVersionCodes
    {
        Base = 1,
        IceCreamSandwich = 14,
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    /// <summary>A token of a window or a remote object.</summary>
    public interface IBinder { }

    /// <summary>An object that can be put into an intent or bundle.</summary>
    public interface IParcelable { }
}
