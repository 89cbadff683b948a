/*
 * Same pattern as AppTranslate, bound to the Licences resource set, so licence texts can be read
 * by id from code or markup.
 */
using MELTAZA.LANLEBEX.StandardControls.Localization;
using System.Reflection;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Localization
{
    class LicenceTextreader : TranslateExtensionBase, IMarkupExtension
    {
        public override string ResourceId
        {
            get { return "MELTAZA.LANLEBEX.Cockpit.Localization.Resx.Licences"; }
        }

        public override Assembly Assembly
        {
            get { return typeof(LicenceTextreader).GetTypeInfo().Assembly; }
        }

		public static string Translate(string textItemId)
		{
			// A fresh instance supplies the Licences resource id.
			return Translate(textItemId, new LicenceTextreader());
		}
	}
}
