// Stand-in for Android's Bundle (Mono.Android binding): saved state handed to OnCreate.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>
    /// A key/value bag of saved state.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
    }
}
