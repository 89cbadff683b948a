using GalaSoft.MvvmLight.Ioc;
using PELBEDOR.Core.Portable.Models;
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
            using var app = new PelbedorHost();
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
}
