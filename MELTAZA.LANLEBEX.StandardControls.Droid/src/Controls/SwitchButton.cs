using Android.Content;
using Android.Widget;

namespace MELTAZA.LANLEBEX.StandardControls.Droid.Controls
{
    /// <summary>
    /// A switch drawn as a track and a thumb; a click toggles it and the checked-change listener
    /// hears the new state.
    /// </summary>
    public class SwitchButton : CompoundButton
    {
        public SwitchButton(Context context) : base(context)
        {
        }

        public int AnimationDuration { get; private set; }

        public int BackDrawableRes { get; private set; }

        public int ThumbDrawableRes { get; private set; }

        /// <summary>
        /// The thumb's margins: left, top, right, bottom.
        /// </summary>
        public float[] ThumbMargin { get; private set; } = new float[4];

        public void SetAnimationDuration(int duration) => AnimationDuration = duration;

        public void SetBackDrawableRes(int backDrawableRes) => BackDrawableRes = backDrawableRes;

        public void SetThumbDrawableRes(int thumbDrawableRes) => ThumbDrawableRes = thumbDrawableRes;

        public void SetThumbMargin(float left, float top, float right, float bottom) => ThumbMargin = new[] { left, top, right, bottom };
    }
}
