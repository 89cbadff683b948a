// Stand-in for Xamarin.Forms' Android activity (FormsAppCompatActivity of Xamarin.Forms.Platform.Android): loads the Forms application and sends it start, sleep and resume with the activity's lifecycle, and the back key.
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
