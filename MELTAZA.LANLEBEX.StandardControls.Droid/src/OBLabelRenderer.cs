/*
 * Picks the typeface of an OBLabel from its Type and from its bold and italic attributes. This
 * runs on first attach and again whenever FontAttributes or Font change.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Font = Xamarin.Forms.Font;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public class OBLabelRenderer : Xamarin.Forms.Platform.Android.LabelRenderer
	{
		private readonly Context context;

		public OBLabelRenderer(Context context) : base(context)
		{
			this.context = context;
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Label> e)
		{
			base.OnElementChanged(e);

			if (Control != null && Element != null)
			{
				UpdateTypeface();
			}

		}

		private void UpdateTypeface()
		{
            // Hard cast, so an element that is not an OBLabel throws InvalidCastException here.
            // The three text types use Georgia and every other type uses Arial, both taken from
            // the cache in Fonts.
            OBLabel element = (OBLabel)Element;
            Typeface tf;
            switch (element.Type)
            {
                case OBLabel.LabelType.NormalText:
                case OBLabel.LabelType.SmallerText:
                case OBLabel.LabelType.SmallText:
                    tf = Fonts.GetGeorgia(context);
                    break;

                default:
                    tf = Fonts.GetArial(context);
                    break;
            }

            Control.SetTypeface(tf, FontAttributesToTypefaceStyle(Element.FontAttributes));
        }

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == Label.FontAttributesProperty.PropertyName ||
				e.PropertyName == Label.FontProperty.PropertyName)
			{
				UpdateTypeface();
			}

		}

		private TypefaceStyle FontAttributesToTypefaceStyle(FontAttributes elementFontAttributes)
		{
			// The combined case is tested first, because otherwise Bold would match alone and the
			// italic would be lost. Bold|Italic gives BoldItalic, Bold gives Bold, Italic gives
			// Italic, and neither flag gives Normal.
			if (elementFontAttributes.HasFlag(FontAttributes.Bold) && elementFontAttributes.HasFlag(FontAttributes.Italic))
			{
				return TypefaceStyle.BoldItalic;
			}
			if (elementFontAttributes.HasFlag(FontAttributes.Bold))
			{
				return TypefaceStyle.Bold;
			}
			else if (elementFontAttributes.HasFlag(FontAttributes.Italic))
			{
				return TypefaceStyle.Italic;
			}
			else
			{
				return TypefaceStyle.Normal;
			}

		}
	}
}
