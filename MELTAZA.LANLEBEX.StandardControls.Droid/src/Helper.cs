/*
 * Translates the shared OBTextAlignment and ObLineBreakMode values into Android gravity flags and
 * settings on a native button.
 */
using System;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public class Helper
	{
		/// <summary>
		/// Gives only the horizontal part, so callers OR in a vertical flag, as
		/// OBTextButtonRenderer does with CenterVertical. An unlisted value throws with its name as
		/// the message.
		/// </summary>
		public static GravityFlags ToDroidTextAlignment(OBTextAlignment alignment)
		{
			switch (alignment)
			{
				case OBTextAlignment.Center:
					return GravityFlags.Center;

				case OBTextAlignment.Left:
					return GravityFlags.Left;

				case OBTextAlignment.Right:
					return GravityFlags.Right;

				default:
					throw new InvalidOperationException(alignment.ToString());
			}
		}

		/// <summary>
		/// Changes the button in place and needs its LayoutParameters set, because the WordWrap and
		/// default branches write Width on them. The truncating modes make the text one line and
		/// put the ellipsis at the start, middle or end.
		/// </summary>
		public static void ToDroidLineBreakMode(Android.Widget.Button control, ObLineBreakMode lineBreakMode)
		{

			switch (lineBreakMode)
			{
				case ObLineBreakMode.NoWrap:
					control.SetSingleLine(true);
					break;

				case ObLineBreakMode.WordWrap:
					control.LayoutParameters.Width = ViewGroup.LayoutParams.WrapContent;
					break;

				case ObLineBreakMode.HeadTruncation:
					control.SetSingleLine(true);
					control.Ellipsize = TextUtils.TruncateAt.Start;
					break;

				case ObLineBreakMode.MiddleTruncation:
					control.SetSingleLine(true);
					control.Ellipsize = TextUtils.TruncateAt.Middle;
					break;

				case ObLineBreakMode.TailTruncation:
					control.SetSingleLine(true);
					control.Ellipsize = TextUtils.TruncateAt.End;
					break;

				default:
					control.LayoutParameters.Width = ViewGroup.LayoutParams.WrapContent;
					break;
			}
		}
	}
}
