using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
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
        public void UserInformation_InDemoMode_ValidInputUnlocksCalibration()
        {
            using var app = new PelbedorOnHost();
            app.WaitFor("<Accept>");
            app.Do("tap Accept", "tap Start demo");
            app.Type("Body height", "175");
            app.Type("Body weight", "70");
            app.Do($"tap {app.Number("Knee extension angle")}", "select list: 175°", "tap OK");
            app.Do($"tap {app.Number("Frontal joint angle")}", "select list: valgus 174°", "tap OK");
            Assert.DoesNotContain("Continue toCalibration", app.Page);
            app.Type("Knee to ground distance", "45");

            Assert.Contains("<Continue toCalibration>", app.Page);
            var model = SimpleIoc.Default.GetInstance<IUserInformationModel>();
            Assert.Equal((175, 70, 175, 450), (model.BodyHeight.Act, model.BodyWeight.Act, model.KneeExtensionAngle.Act, model.KneeToGroundDistance.Act));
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
            var device = Recorder<IPelbedorDeviceService>.Create();
            var yielding = new OptimizationOfLevelWalkingModel { YieldingFlexionResistance = new Slider { Min = 0, Act = 30 } };
            var safety = new GeneralSettingsModel { FlexionResistanceInSecurityMode = new Slider { Min = 0, Act = 50 } };
            var stance = new StancePhaseModel(new Translator()) { StancePhaseFlexResistance = new Slider { Act = 20 } };
            var page = new StancePhaseViewModel(null, device.Instance, new Translator(), stance, null, null, null, null, null, yielding, safety, null, null, null, null, null);

            page.StancePhaseFlexResistanceAct = 40;

            Assert.Equal((40, 40), (yielding.YieldingFlexionResistance.Min, yielding.YieldingFlexionResistance.Act));
            Assert.Equal((40, 50), (safety.FlexionResistanceInSecurityMode.Min, safety.FlexionResistanceInSecurityMode.Act));
            Assert.Equal(40, stance.StancePhaseFlexResistance.Act);
            var sent = device.Recorder.Calls.Where(c => c.Method == nameof(IPelbedorDeviceService.SetSliderValueAsync)).Select(c => (c.Args[0], c.Args[1])).ToList();
            Assert.Equal(new[] { ((object)"SL_STF", (object)40), ("SL_STFPLUS", 40) }, sent);
        }
    }
}
