// Stand-in for Android's Context (Mono.Android binding).
namespace Android.Content
{
    /// <summary>
    /// An app context: activities and the application derive from it.
    /// </summary>
    public abstract partial class Context : Java.Lang.Object
    {
    }
}
