using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Application = Xamarin.Forms.Application;

namespace Tests.Cockpit
{
    /// <summary>
    /// Runs Cockpit on the host stand-in as the README's command does: its Android start
    /// (Cockpit's Android launcher activity) with the app's data in a folder of its own.
    /// </summary>
    public sealed class CockpitRig : IDisposable
    {
        private readonly string home = Environment.GetEnvironmentVariable("HOME");

        public CockpitRig()
        {
            Folder = Path.Combine(Path.GetTempPath(), "cockpit-" + Guid.NewGuid().ToString("N"));
            AndroidHost.Host.Configure(AndroidHost.HostOptions.Parse(new[] { "cockpit", "--data", Folder }));
        }

        public string Folder { get; }

        /// <summary>
        /// The app's database, where its Android start keeps it.
        /// </summary>
        public string Database => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ObCockpit.db3");

        public AndroidHost.Host Host { get; } = new AndroidHost.Host();

        public App App => Application.Current as App;

        /// <summary>
        /// Starts the launcher and waits until the menu stands; returns the shown page.
        /// </summary>
        public string Start()
        {
            Host.Start(System.Reflection.Assembly.Load("Cockpit.Droid"));
            WaitFor(() => App?.SelectionLines != null);
            return Show();
        }

        /// <summary>
        /// Starts the launcher and waits until the stored device is online.
        /// </summary>
        public void StartOnline()
        {
            Start();
            WaitFor(() => SimpleIoc.Default.GetInstance<ICockpitDeviceService>().AppIsOnline);
        }

        /// <summary>
        /// Runs a typed command and returns the shown page after it.
        /// </summary>
        public string Do(string command)
        {
            Host.Execute(command);
            AndroidSystem.WaitForIdle();
            return Show();
        }

        /// <summary>
        /// The shown page as text.
        /// </summary>
        public string Show() => Host.Show();

        /// <summary>
        /// Polls for up to ten seconds; the condition is read on the main thread.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 400; i++)
            {
                if (AndroidSystem.RunOnMainThread(condition))
                {
                    return;
                }

                Thread.Sleep(25);
            }

            throw new TimeoutException();
        }

        /// <summary>
        /// Polls an asynchronous condition off the main thread for up to ten seconds.
        /// </summary>
        public static void WaitFor(Func<Task<bool>> condition)
        {
            for (var i = 0; i < 400; i++)
            {
                if (Task.Run(condition).GetAwaiter().GetResult())
                {
                    return;
                }

                Thread.Sleep(25);
            }

            throw new TimeoutException();
        }

        /// <summary>
        /// Lets go of the device first (its Bluetooth receiver is unregistered while registered),
        /// then resets the Android stand-in.
        /// </summary>
        public void Dispose()
        {
            if (App != null && SimpleIoc.Default.IsRegistered<IViennaBluetoothService>())
            {
                SimpleIoc.Default.GetInstance<ICockpitDevicePollingService>().Stop();
                Task.Run(() => SimpleIoc.Default.GetInstance<IViennaBluetoothService>().DisconnectAsync()).Wait();
            }

            // An exception that escaped on the main thread would have closed the app: the test fails with it.
            var crash = AndroidSystem.LastUncaughtException;
            AndroidSystem.Reset();
            Environment.SetEnvironmentVariable("HOME", home);
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Forms.Init(null, null);
            SynchronizationContext.SetSynchronizationContext(context);
            if (crash != null)
            {
                throw new InvalidOperationException("the app's main thread threw", crash);
            }
        }
    }

    /// <summary>
    /// Cockpit's tests run alone: the app's storage closes every pooled database connection of
    /// the process, and the app shares the Android stand-in and Application.Current with the
    /// other Forms tests.
    /// </summary>
    [CollectionDefinition("Cockpit", DisableParallelization = true)]
    public class CockpitCollection
    {
    }
}
