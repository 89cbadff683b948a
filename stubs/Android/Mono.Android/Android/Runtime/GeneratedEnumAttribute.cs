// Stand-in for Android's Xamarin binding runtime (Mono.Android: Android.Runtime): marks a parameter of a bound enum type.
using System;

namespace Android.Runtime
{
    /// <summary>Marks a value of a bound Java enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Keeps a member from the linker.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
