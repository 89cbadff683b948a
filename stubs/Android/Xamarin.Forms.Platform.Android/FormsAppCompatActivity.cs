// Stand-in for Xamarin.Forms' Android activity (FormsAppCompatActivity of Xamarin.Forms.Platform.Android): loads the Forms application and sends it start, sleep and resume with the activity's lifecycle, and the back key.
using System.Linq;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that hosts a Forms application: the app starts with the activity's first start,
    /// sleeps when the activity stops and resumes when it restarts; the back key goes to the shown
    /// page first.
    /// </summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application application;
        private bool started;
        private bool appeared;

        /// <summary>The application loaded by <see cref="LoadApplication"/>.</summary>
        public Application FormsApplication => application;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new System.ArgumentNullException(nameof(application));
            Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
        }

        /// <summary>The shown main page appears with the activity's first resume and whenever the app sets another one.</summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && !appeared)
            {
                appeared = true;
                application.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) ((IPageController)application.MainPage)?.SendDisappearing(); };
                application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(application.MainPage); };
                Show(application.MainPage);
            }
        }

        /// <summary>
        /// The page appears; a master-detail page's new detail appears in place of the old one, and a
        /// navigation page shows its top page after a push or pop, as their renderers would.
        /// </summary>
        private static void Show(Page page)
        {
            if (page is MasterDetailPage masterDetail)
            {
                masterDetail.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(MasterDetailPage.Detail)) ((IPageController)masterDetail.Detail)?.SendDisappearing(); };
                masterDetail.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(MasterDetailPage.Detail)) Show(masterDetail.Detail); };
                Show(masterDetail.Detail);
            }
            if (page is NavigationPage navigation)
            {
                void Switch(object sender, NavigationEventArgs e)
                {
                    foreach (IPageController hidden in navigation.Navigation.NavigationStack.Where(p => p != navigation.CurrentPage))
                    {
                        hidden.SendDisappearing();
                    }
                    ((IPageController)navigation.CurrentPage)?.SendAppearing();
                }
                navigation.Pushed += Switch;
                navigation.Popped += Switch;
                navigation.PoppedToRoot += Switch;
            }
            ((IPageController)page)?.SendAppearing();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            application?.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        /// <summary>The back key: the shown page handles it (a navigation page pops), else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var modal = application?.MainPage?.Navigation.ModalStack;
            var page = modal != null && modal.Count > 0 ? modal[modal.Count - 1] : application?.MainPage;
            if (page != null && page.SendBackButtonPressed())
            {
                return;
            }
            if (modal != null && modal.Count > 0)
            {
                application.MainPage.Navigation.PopModalAsync();
                return;
            }
            base.OnBackPressed();
        }
    }
}
