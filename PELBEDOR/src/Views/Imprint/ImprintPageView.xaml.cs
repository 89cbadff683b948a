/*
 * Content view for the imprint page. After loading its XAML, it fills LblArticleNumber with a
 * translated article number chosen by the platform it runs on.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.MasterEntities;

using GalaSoft.MvvmLight.Ioc;

using Xamarin.Forms;

namespace PELBEDOR.Views.Imprint
{
    public partial class ImprintPageView : VisibilityAwareContentView
    {
        public ImprintPageView()
        {
            InitializeComponent();

            var translator = SimpleIoc.Default.GetInstance<ITranslator>();
            string articleNumber;
            // RuntimePlatform is compared as a string. For example, on Android the label gets the
            // translation of lbl_app_article_nr_android.
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    articleNumber = translator.Translate("lbl_app_article_nr_ios");
                    break;
                case "Android":
                    articleNumber = translator.Translate("lbl_app_article_nr_android");
                    break;
                default:
                    // Any other platform gets a dash and does no translation lookup.
                    articleNumber = "—";
                    break;
            }

            LblArticleNumber.Text = articleNumber;
        }
    }
}
