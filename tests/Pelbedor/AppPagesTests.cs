using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.OS;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.Core.Droid.Timer;
using MELTAZA.LANLEBEX.Core.Droid.Trace;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Core.Timer;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Extensions;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.Droid.Services;
using Xamarin.Forms;
using Xunit;

namespace Tests.Pelbedor
{
    /// <summary>
    /// Tests that start PELBEDOR's App; they share SimpleIoc.Default and Application.Current, so they
    /// run alone.
    /// </summary>
    [CollectionDefinition("Pelbedor app", DisableParallelization = true)]
    public class PelbedorAppCollection
    {
    }

    /// <summary>
    /// PELBEDOR's pages and dialogs, built as the app builds them once it has started in demo mode.
    /// </summary>
    [Collection("Pelbedor app")]
    public class AppPagesTests
    {
        /// <summary>
        /// The keys of Dialogs/DialogConfiguration with the arguments their callers pass.
        /// </summary>
        private static readonly (string Key, object[] Args)[] Dialogs =
        {
            ("eulaDialog", new object[] { false }),
            ("oslDialog", new object[0]),
            ("loginDialog", new object[0]),
            ("calibrationSucceededDialog", new object[0]),
            ("cockpitAppConfigTransferDialog", new object[0]),
            ("connectToDeviceDialog", new object[0]),
            ("progressNotCancelable", new object[0])
        };

        /// <summary>
        /// Runs the body on a main thread of its own, as Android runs the app on its looper: Forms
        /// takes it as the main thread and what the app posts to it runs after the current work.
        /// </summary>
        private static async Task OnMainThread(Func<Task> body)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var main = new HandlerThread("main");
            main.Start();
            main.Looper.UncaughtException = e => done.TrySetException(e);
            new Handler(main.Looper).Post(async () =>
            {
                try
                {
                    await body();
                    done.TrySetResult(true);
                }
                catch (Exception e)
                {
                    done.TrySetException(e);
                }
            });
            try
            {
                await done.Task;
            }
            finally
            {
                main.QuitSafely();
            }
        }

        /// <summary>
        /// Registers the platform services as MainActivity does (those only Android has answer
        /// defaults), starts the app and enters demo mode, which loads the configuration the
        /// wizard pages show.
        /// </summary>
        private static async Task<App> StartInDemoMode()
        {
            SimpleIoc.Default.Reset();
            Forms.Init(null, null);

            SimpleIoc.Default.Register<IMetronomeFactory, OBMetronomeFactory>();
            SimpleIoc.Default.Register<IDatabaseConnection, DatabaseConnectionService_Droid>();
            SimpleIoc.Default.Register<ITrace, OBTrace_Droid>();
            SimpleIoc.Default.Register<ILocalize, Localizer>();
            SimpleIoc.Default.Register(() => Recorder<IBluetoothManager>.Create().Instance);
            SimpleIoc.Default.Register(() => Recorder<ISystemService>.Create().Instance);
            SimpleIoc.Default.Register(() => Recorder<IBluetoothAdapterService>.Create().Instance);
            SimpleIoc.Default.Register(() => Recorder<IPermissionManager>.Create().Instance);
            SimpleIoc.Default.Register(() => Recorder<IKeyboardService>.Create().Instance);
            SimpleIoc.Default.Register(() => Recorder<IDataOverviewExportService>.Create().Instance);
            SimpleIoc.Default.Register(() => Recorder<IDeviceSecurityService>.Create().Instance);

            var app = new App();
            var navigation = SimpleIoc.Default.GetInstance<IOBNavigationService>();
            await Until(() => navigation.CurrentPageKey == "User Login");

            SimpleIoc.Default.GetInstance<UserLoginViewModel>().DemoModeCommand.Execute(null);
            await Until(() => navigation.CurrentPageKey == "User Information");
            return app;
        }

        /// <summary>
        /// Waits for the condition, then for the work the main thread had queued by then, as a
        /// user's tap comes after it.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
            await Task.Yield();
        }

        private static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Asserts that every element XAML names below the root was found by InitializeComponent.
        /// </summary>
        private static void AssertNamedElements(Element root)
        {
            var named = Tree(root)
                .SelectMany(e => e.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.GetCustomAttribute<GeneratedCodeAttribute>()?.Tool.EndsWith("XamlG") == true)
                    .Select(f => (Field: f, Value: f.GetValue(e))))
                .ToList();
            Assert.All(named, n => Assert.True(n.Value != null, n.Field.DeclaringType.Name + "." + n.Field.Name));
        }

        [Fact]
        public Task EachPageOfThePageTableAndEachDialogIsBuiltWithItsNamedElements() => OnMainThread(async () =>
        {
            var app = await StartInDemoMode();

            foreach (var page in SimpleIoc.Default.GetInstance<IOBNavigationService>().Pages)
            {
                var built = (BasicPage)Activator.CreateInstance(page.Value);
                Assert.NotNull(built.MainContentView);
                AssertNamedElements(built);
            }

            var dialogService = SimpleIoc.Default.GetInstance<IOBDialogService>();
            foreach (var dialog in Dialogs)
            {
                var answer = dialogService.ShowCustomDialog(dialog.Key, dialog.Args);
                var shown = Tree(app.ShownPage()).OfType<IOBDialog>().LastOrDefault();
                Assert.NotNull(shown);
                AssertNamedElements((Element)shown);
                dialogService.CloseDialog();
                Assert.Equal(DialogResult.Aborted, await answer);
            }
        });
    }
}
