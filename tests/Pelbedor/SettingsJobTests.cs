using System;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using Xunit;

namespace Tests.Pelbedor
{
    /// <summary>
    /// The settings jobs of PELBEDOR (user information, calibration, stance phase, level walking,
    /// my modes, general settings), each driven through the host as a user would.
    /// </summary>
    [Collection("Forms")]
    public class SettingsJobTests
    {
        [Fact]
        public void UserInformation_WritesItsSliders_AndValidInputUnlocksCalibration()
        {
            // Disposing the app at the end resets the shared process, and rethrows any exception
            // the app's main thread threw.
            using var app = new PelbedorOnHost();
            app.Connect();
            // The button to calibration is absent until all user information is valid.
            Assert.DoesNotContain("Continue toCalibration", app.Page);
            app.EnterUserInformation();
            // An invalid value after valid input takes the way to calibration away again.
            Assert.DoesNotContain("Continue toCalibration", app.Type("Body height", "300"));
            app.Type("Body height", "175");
            // Two numbers before the "Unilateral" line is the element for that option, the same
            // offset Connect uses for unit options. SL_BILATERAL is expected as 0 below.
            app.Do($"tap {app.Number("Unilateral") - 2}");
            // The values are read back after a reconnect, so they are the ones stored on the
            // device, not the ones the page holds.
            app.Reconnect();

            // The knee to ground distance typed as 45 cm is read back as 450, ten times the typed
            // value.
            Assert.Equal(new[] { 175, 70, 175, 174, 450, 0, 31 },
                app.ReadBack("SL_BDYHGHT", "SL_BDYWGHT", "SL_KNEXTANG", "SL_FRONTANG", "SL_KNGND", "SL_BILATERAL", "SL_APPDATA1"));
        }

        [Fact]
        public void UserInformation_InchesPickedWithADecimalComma_AreTheDistance()
        {
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // A German culture makes the decimal separator a comma. The setting is process-wide,
            // so it is restored in finally for the tests that follow.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var app = new PelbedorOnHost();
                // Pounds and feet/inches, so the distance is picked as whole inches plus a
                // fraction.
                app.Connect("lbs", "ft / in");
                app.WaitFor("(fraction)");
                // 19 13/16 in is 50.32 cm, taken as 50.5 cm; 22 3/16 in is 56.36 cm, taken as 56.5 cm.
                app.Do($"tap {app.Number("fraction")}");
                app.Do($"select {app.Number("list:")} 13/16", "tap OK", $"tap {app.Number("Knee to ground distance")}");
                // The fraction is set before the inches here, and no limit message may appear for
                // the result.
                Assert.DoesNotContain("must not be above", app.Do($"select {app.Number("list:")} 19", "tap OK"));
                app.Do($"tap {app.Number("Knee to ground distance")}");
                app.Do($"select {app.Number("list:")} 22", "tap OK", $"tap {app.Number("fraction")}");
                app.Do($"select {app.Number("list:")} 3/16", "tap OK");
                app.Reconnect();
                // 56.5 cm, in the same tenfold unit as the 450 of the first test.
                Assert.Equal(565, app.ReadBack("SL_KNGND")[0]);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void UserInformation_InDemoMode_ValidInputUnlocksCalibration()
        {
            using var app = new PelbedorOnHost();
            app.AcceptEula();
            // Demo mode has no device to reconnect to, so the values are checked on the model in
            // the container instead of through ReadBack.
            app.Do("tap Start demo");
            app.EnterUserInformation();

            var model = SimpleIoc.Default.GetInstance<IUserInformationModel>();
            Assert.Equal((175, 70, 175, 450), (model.BodyHeight.Act, model.BodyWeight.Act, model.KneeExtensionAngle.Act, model.KneeToGroundDistance.Act));
        }

        [Fact]
        public void Calibration_ShowsThePreconditionErrors_ThenCalibratesAndGoesOnToStancePhase()
        {
            using var app = new PelbedorOnHost();
            app.Connect();
            app.EnterUserInformation();
            app.Do("tap Continue toCalibration");
            app.WaitFor("Calibration mode");
            app.Do("tap OK");
            app.WaitFor("The knee is not extended enough.");
            Assert.Contains("<Calibrate> (disabled)", app.Page);
            // The mode is 4 while the calibration page is shown, and 0 once calibration mode has
            // ended.
            Assert.Equal(4, app.Mode);

            // Sets the joint angle that lets the "knee not extended" check pass, as Calibrate
            // does.
            app.Device.Settings.JointAngle = 2;
            app.WaitFor("<Calibrate>\n");
            Assert.DoesNotContain("The knee is not extended enough.", app.Page);
            // The lower leg tilts forward and back by 20° a reading: no two successive readings
            // differ by more than 50, but the four readings the page compares do.
            foreach (var roll in Enumerable.Range(-8, 17).Select(i => 125 - 20 * Math.Abs(i)))
            {
                // Range(-8, 17) gives i from -8 to 8, so the angles are -35, -15, 5, …, 125 at i =
                // 0, and back down to -35. Each step is 20.
                app.Device.Settings.NextRollAngles.Enqueue((short)roll);
            }
            app.WaitFor("The user is not standing still.");
            Assert.Contains("<Calibrate> (disabled)", app.Page);
            // The button comes back once the queued angles have passed.
            app.WaitFor("<Calibrate>\n");
            app.Do("tap Calibrate");
            app.WaitFor("The calibration was successful.");
            // Closed without its answer (as the app closes a dialog when reconnecting ends), the
            // dialog leaves the page on calibration, not busy.
            SimpleIoc.Default.GetInstance<IOBDialogService>().CloseDialog();
            // After the dialog closes, the page offers both to go on and to calibrate again.
            app.WaitFor("<Continue toStance phase>\n");
            app.Do("tap Calibrate again");
            app.WaitFor("The calibration was successful.");
            app.Do("tap OK");
            app.WaitFor("Calibration mode ended");
            app.Do("tap OK");
            app.WaitFor("Stance phase\n");
            Assert.Equal(0, app.Mode);

            app.Reconnect();
            // The stored calibration roll angle equals -35, the angle the queued sequence ends on.
            Assert.Equal(new[] { -35, 1 }, app.ReadBack("SL_RACALIB", "SL_APPDATA2"));
        }

        [Fact]
        public void StancePhase_WritesItsSliders_AndTheStandingFunctionType()
        {
            using var app = new PelbedorOnHost();
            app.Connect();
            app.EnterUserInformation();
            app.Calibrate();
            // Each command targets an element by its number next to a label. One after the label
            // is its field or switch. Two before "Deliberate" is that option, as in Connect.
            app.Do($"type {app.Number("Flexion resistance") + 1} 70", $"tap {app.Number("Sitting function") + 1}",
                $"tap {app.Number("Standing function") + 1}", $"tap {app.Number("Deliberate") - 2}",
                $"tap {app.Number("Acoustic feedback during swing phase Acoustic feedback training") + 1}");
            app.Reconnect();

            // Expected values: 70 typed, sitting function switched off, standing function on, the
            // "Deliberate" type as 2, and swing-phase feedback on.
            Assert.Equal(new[] { 70, 0, 1, 2, 1 }, app.ReadBack("SL_STF", "SL_SITFUN", "SL_STNCFUN", "SL_STNCFUNTYPE", "SL_SWUFDBCK"));
            // The yielding and safety flexion may not stay below the stance flexion.
            Assert.Equal(new[] { 70, 70 }, app.ReadBack("SL_STFPLUS", "SL_SFTYF"));
        }

        [Fact]
        public void LevelWalking_WritesItsThreeSliders()
        {
            using var app = new PelbedorOnHost();
            app.Connect();
            app.EnterUserInformation();
            app.Calibrate();
            // 70 is written through the device service before the first visit, so the test can
            // tell whether showing the page overwrites it.
            SimpleIoc.Default.GetInstance<IPelbedorDeviceService>().SetSliderValueAsync("SL_SWFTA", 70).Wait();
            app.Do("tap Continue toOptimization of level walking");
            // The sliders get their ranges when the page has appeared, after its labels show; a
            // value typed before would be clamped to the default range 0..1.
            app.WaitFor("(30..80)");
            // The first visit writes nothing: the value stored before stays, though its range comes first.
            Assert.Equal(70, app.ReadBack("SL_SWFTA")[0]);
            // Typed after the ranges are shown, so none of these is clamped.
            app.Do($"type {app.Number("Yielding flexion resistance") + 1} 65", $"type {app.Number("Extension resistance") + 1} 20",
                $"type {app.Number("Maximum swing phase flexion") + 1} 55");
            app.Reconnect();

            Assert.Equal(new[] { 65, 20, 55 }, app.ReadBack("SL_STFPLUS", "SL_STE", "SL_SWFTA"));
        }

        [Fact]
        public void MyModes_TileAsksThenChangesTheMode_AndTheMyModeSlidersAreWritten()
        {
            using var app = new PelbedorOnHost();
            app.Connect();
            app.EnterUserInformation();
            app.Calibrate();
            app.Do("tap Continue toOptimization of level walking", "tap Continue toMy modes");
            app.WaitFor("Base damping");
            // One number before the tile's label is the tile itself. Tapping it asks for a mode
            // change before changing anything.
            app.Do($"tap {app.Number("2. Training mode") - 1}");
            app.WaitFor("Mode change");
            app.Do("tap Cancel");
            // Cancel keeps the mode at 0. The next tap followed by OK switches to the training
            // mode.
            Assert.Equal(0, app.Mode);
            app.Do($"tap {app.Number("2. Training mode") - 1}", "tap OK");
            Assert.Equal(ModeIds.trainingMode, app.Mode);
            app.Do($"type {app.Number("Base damping") + 1} 45", $"type {app.Number("Damping gain") + 1} 35");
            app.Reconnect();

            Assert.Equal(new[] { 45, 35 }, app.ReadBack("SL_MYBASE", "SL_MYGAIN"));
        }

        [Fact]
        public void GeneralSettings_SetsMode5WhileShown_AndWritesItsSliders()
        {
            using var app = new PelbedorOnHost();
            app.Connect();
            app.EnterUserInformation();
            app.Calibrate();
            app.Do("tap Continue toOptimization of level walking", "tap Continue toMy modes", "tap Continue toGeneral settings");
            app.WaitFor("Mode change");
            // Showing the stored values writes none of them (a refused write would say so).
            app.Device.Settings.Fail = "nack:sp";
            app.Do("tap OK");
            app.WaitFor("Signal volume");
            Assert.Equal(5, app.Mode);
            // An empty command only refreshes the page, and the refused-write message must not
            // appear on it.
            Assert.DoesNotContain("The value could not be set on the component.", app.Do(""));
            // Writes succeed again from here on, so the typed values below reach the device.
            app.Device.Settings.Fail = null;
            app.Do($"type {app.Number("Signal volume") + 1} 80", $"type {app.Number("Signal frequency") + 1} 2000",
                $"type {app.Number("Flexion resistance in safety mode") + 1} 75");

            app.Do("tap Continue toCockpit app configuration");
            app.WaitFor("Mode change");
            app.Do("tap OK");
            app.WaitFor("Cockpit app configuration\n");
            // Leaving General settings asks again and returns the device to mode 0.
            Assert.Equal(0, app.Mode);

            app.Reconnect();
            Assert.Equal(new[] { 80, 2000, 75 }, app.ReadBack("SL_VOL", "SL_PITCH", "SL_SFTYF"));
        }
    }

    /// <summary>
    /// The rules the settings pages rest on.
    /// </summary>
    public class SettingsRuleTests
    {
        [Fact]
        public void StanceFlexion_RaisesTheMinimumOfYieldingAndSafetyFlexion_AndSendsOnlyValuesBelowIt()
        {
            // The device service records each SetSliderValueAsync call, so the test can check
            // which sliders were written.
            var device = Recorder<IPelbedorDeviceService>.Create();
            var yielding = new OptimizationOfLevelWalkingModel { YieldingFlexionResistance = new Slider { Min = 0, Act = 30 } };
            var safety = new GeneralSettingsModel { FlexionResistanceInSecurityMode = new Slider { Min = 0, Act = 50 } };
            var stance = new StancePhaseModel(new Translator()) { StancePhaseFlexResistance = new Slider { Act = 20 } };
            // Only the stance, yielding and safety models and the device service are given. All
            // other arguments are null.
            var page = new StancePhaseViewModel(null, device.Instance, new Translator(), stance, null, null, null, null, null, yielding, safety, null, null, null, null, null);

            // Trace: the stance value 40 raises both minimums to 40. Yielding Act 30 lies below 40
            // and is raised to 40. Safety Act 50 is already above and stays.
            page.StancePhaseFlexResistanceAct = 40;

            Assert.Equal((40, 40), (yielding.YieldingFlexionResistance.Min, yielding.YieldingFlexionResistance.Act));
            Assert.Equal((40, 50), (safety.FlexionResistanceInSecurityMode.Min, safety.FlexionResistanceInSecurityMode.Act));
            Assert.Equal(40, stance.StancePhaseFlexResistance.Act);
            var sent = device.Recorder.Calls.Where(c => c.Method == nameof(IPelbedorDeviceService.SetSliderValueAsync)).Select(c => (c.Args[0], c.Args[1])).ToList();
            // Boxed to (object, object) so the expected pairs compare equal to the recorded
            // argument pairs.
            Assert.Equal(new[] { ((object)"SL_STF", (object)40), ("SL_STFPLUS", 40) }, sent);
        }

        [Fact]
        public void LevelWalking_RefreshShowsTheYieldingFlexionOfReloadedDeviceData()
        {
            var model = new OptimizationOfLevelWalkingModel { YieldingFlexionResistance = new Slider { Act = 65 }, ExtensionResistance = new Slider(), MaxSwingFunctionAngle = new Slider() };
            var page = new OptimizationOfLevelWalkingViewModel(null, Recorder<IPelbedorDeviceService>.Create().Instance, model, Recorder<IConnectionManager>.Create().Instance, null, null,
                new Translator(), Recorder<IWizardViewModel>.Create().Instance, Recorder<IUIStateModel>.Create().Instance, null, null, null);
            var changed = new System.Collections.Generic.List<string>();
            page.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // A new slider object replaces the old one, as reloading device data does, and no
            // change event is raised for it.
            model.YieldingFlexionResistance = new Slider { Min = 70, Act = 70 };
            // Appearing must raise change events for both the slider and its Act value, so the
            // page shows the reloaded 70.
            page.OnAppearing();

            Assert.Contains(nameof(page.YieldingFlexionResistance), changed);
            Assert.Contains(nameof(page.YieldingFlexionResistanceAct), changed);
        }
    }
}
