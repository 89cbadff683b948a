using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using MELTAZA.LANLEBEX.Bluetooth;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Droid.Services;
using MELTAZA.LANLEBEX.Cockpit.Services.Database;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Storage.Core;
using Xamarin.Forms;
using UneDeviceStandIn;
using Xunit;

namespace Tests.Cockpit
{
    /// <summary>
    /// Starts Cockpit's App on the Forms stand-in the way its Android start does: on a main thread
    /// of its own (a looper), with the app's data (database, legacy store) in a folder of its own.
    /// Test steps run on that main thread through Run.
    /// </summary>
    public sealed class CockpitRig : IDisposable
    {
        private readonly List<Exception> errors = new List<Exception>();
        private readonly Looper looper;
        private readonly Handler main;

        private readonly SimulatedUneDevice device;

        /// <summary>
        /// With a device, the phone's Bluetooth reaches it.
        /// </summary>
        public CockpitRig(SimulatedUneDevice device = null)
        {
            this.device = device;
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            Folder = Path.Combine(Path.GetTempPath(), "cockpit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Android.Host.AndroidSystem.DataFolder = Folder;

            Looper prepared = null;
            using (var ready = new ManualResetEventSlim())
            {
                new Thread(() =>
                {
                    Looper.Prepare();
                    prepared = Looper.MyLooper();
                    prepared.UncaughtException = e => { lock (errors) errors.Add(e); };
                    ready.Set();
                    Looper.Loop();
                }) { IsBackground = true }.Start();
                ready.Wait();
            }

            looper = prepared;
            main = new Handler(looper);
            Run(() =>
            {
                Forms.Init(null, null);
                return Task.CompletedTask;
            }).Wait();
        }

        /// <summary>
        /// Runs the step on the main thread; it fails with the step's exception or with one that
        /// the main thread met meanwhile.
        /// </summary>
        public Task Run(Func<Task> step)
        {
            var done = new TaskCompletionSource<bool>();
            main.Post(async () =>
            {
                try
                {
                    await step();
                    lock (errors)
                    {
                        if (errors.Count > 0) throw new AggregateException(errors);
                    }

                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public string Folder { get; }

        public App App { get; private set; }

        public NavigationPage Detail => (App?.MainPage as MasterDetailPage)?.Detail as NavigationPage;

        /// <summary>
        /// Creates the app (as LoadApplication would), lets the shown page appear, and waits until
        /// the menu stands.
        /// </summary>
        public async Task<Page> Start()
        {
            App = new App(RegisterPlatformServices);
            await WaitFor(() => App.SelectionLines != null && Detail?.CurrentPage != null);
            var page = Detail.CurrentPage;
            ((IPageController)page).SendAppearing();
            return page;
        }

        public static Task WaitFor(Func<bool> condition) => WaitFor(() => Task.FromResult(condition()));

        /// <summary>
        /// Polls for up to ten seconds.
        /// </summary>
        public static async Task WaitFor(Func<Task<bool>> condition)
        {
            for (var i = 0; i < 400; i++)
            {
                if (await condition())
                {
                    return;
                }

                await Task.Delay(25);
            }

            throw new TimeoutException();
        }

        private void RegisterPlatformServices()
        {
            SimpleIoc.Default.Register<IDatabaseConnection>(() => new FolderConnection(Folder));
            SimpleIoc.Default.Register<IDatabaseMigrationService>(() => new DatabaseMigrationService_Droid(Android.App.Application.Context));
            SimpleIoc.Default.Register<IDeviceInformationService, PackageInformation>();
            SimpleIoc.Default.Register<IDispatcherService, DispatcherService_Droid>();
            if (device != null)
            {
                SimpleIoc.Default.Register<IBluetoothManager>(() => new LoopbackBluetooth(device));
            }
        }

        /// <summary>
        /// The device polling stops, and Forms goes back to running main-thread work inline, as
        /// the other Forms tests expect; what the app still posts to its main thread is dropped.
        /// </summary>
        public void Dispose()
        {
            if (App != null && SimpleIoc.Default.IsRegistered<ICockpitDevicePollingService>())
            {
                SimpleIoc.Default.GetInstance<ICockpitDevicePollingService>().Stop();
            }

            looper.Quit();
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Forms.Init(null, null);
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private class FolderConnection : BaseDatabaseConnection
        {
            private readonly string folder;

            public FolderConnection(string folder) : base(new NoKey())
            {
                this.folder = folder;
            }

            protected override string ComposePathInternal(string databaseName) => Path.Combine(folder, databaseName + ".db3");
        }

        private class NoKey : IDatabaseSecurityService
        {
            public Task<string> GetEncryptionKey() => Task.FromResult("key");

            public Task<string> GenerateEncryptionKey() => Task.FromResult("key");

            public Task<string> GetSaltAsync() => Task.FromResult("salt");
        }

        private class PackageInformation : IDeviceInformationService
        {
            public string Version => "2.1.0";

            public string BuildNumber => "42";

            public string BundleIdentifier => "com.standin.cockpit";
        }
    }

    /// <summary>
    /// Cockpit's tests run alone: the app's storage closes every pooled database connection of
    /// the process, and its pages share Application.Current with the other Forms tests.
    /// </summary>
    [CollectionDefinition("Cockpit", DisableParallelization = true)]
    public class CockpitCollection
    {
    }
}
