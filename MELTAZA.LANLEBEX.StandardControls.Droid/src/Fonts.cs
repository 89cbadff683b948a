/*
 * Loads the Georgia and Arial typefaces from the app assets on first request and keeps each in a
 * static field for later calls. A failed load returns null without caching anything, so the next
 * call tries the asset again.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public static class Fonts
	{
		static Typeface georgiaTypeFace;
		static Typeface arialTypeFace;

		public static Typeface GetGeorgia(Context context)
		{
			if (georgiaTypeFace == null)
			{
				try
				{
					georgiaTypeFace = Typeface.CreateFromAsset(context.Assets, "Georgia.ttf");
				}
				catch (Exception)
				{
					return null;
				}

			}

			return georgiaTypeFace;
		}

		public static Typeface GetArial(Context context)
		{
			if (arialTypeFace == null)
			{
				try
				{
					arialTypeFace = Typeface.CreateFromAsset(context.Assets, "Arial.ttf");
				}
				catch (Exception)
				{
					return null;
				}
			}
			return arialTypeFace;
		}
	}
}
