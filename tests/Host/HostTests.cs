using System;
using System.IO;
using System.Threading;
using Android.App;
using Android.Host;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Environment = System.Environment;
using Application = Xamarin.Forms.Application;

namespace Tests.Host
{
    /// <summary>
    /// The launcher of the host tests: starts Forms and loads a one-page app, as an app's main activity does.
    /// </summary>
    [Activity(MainLauncher = true)]
    public class HostTestActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            LoadApplication(new HostTestApp());
        }
    }

    public class HostTestApp : Application
    {
        public HostTestApp()
        {
            var greeting = new Label { Text = "Hello" };
            var name = new Entry { Placeholder = "Name" };
            var greet = new Button { Text = "Greet" };
            greet.Clicked += (s, e) => greeting.Text = $"Hello {name.Text} ({Starts} start)";
            MainPage = new ContentPage { Title = "Test", Content = new StackLayout { Children = { greeting, name, greet } } };
        }

        public int Starts { get; private set; }

        protected override void OnStart() => Starts++;
    }

    [Collection("Forms")]
    public class HostTests : IDisposable
    {
        private readonly string home = Environment.GetEnvironmentVariable("HOME");
        private readonly string data = Path.Combine(Path.GetTempPath(), "hosttest-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void StartsTheLauncherAndActsOnTypedCommands()
        {
            AndroidHost.Host.Configure(AndroidHost.HostOptions.Parse(new[] { "test", "--data", data }));
            var host = new AndroidHost.Host();
            host.Start(typeof(HostTestActivity).Assembly);

            Assert.Equal(Path.Combine(data, "Documents"), Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            var output = new StringWriter();
            host.Run(new StringReader("type Name Ann\ntap Greet\nback\n"), output);

            var text = output.ToString();
            Assert.Contains("== Test ==", text);
            Assert.Contains("[2] [] (Name)", text);
            Assert.Contains("Hello Ann (1 start)", text);
            Assert.Contains("(the app has closed)", text);
            Assert.Empty(AndroidSystem.Activities);
        }

        public void Dispose()
        {
            AndroidSystem.Reset();
            Environment.SetEnvironmentVariable("HOME", home);
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Forms.Init(null, null);
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
