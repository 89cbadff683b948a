// Stand-in for Android's Uri (Mono.Android: Android.Net.Uri).
namespace Android.Net
{
    /// <summary>
    /// A parsed URI string.
    /// </summary>
    public class Uri : Java.Lang.Object
    {
        private readonly string value;

        protected Uri(string value) { this.value = value; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Scheme => value.Contains(":") ? value.Substring(0, value.IndexOf(':')) : null;

        /// <summary>
        /// Path stays percent-encoded here, unlike Android's getPath, which decodes it.
        /// </summary>
        public string Path => System.Uri.TryCreate(value, System.UriKind.Absolute, out var u) ? u.AbsolutePath : value;

        public override string ToString() => value;
    }
}
