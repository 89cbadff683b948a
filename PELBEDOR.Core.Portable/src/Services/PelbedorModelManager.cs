/*
 * Copies a loaded UNE device configuration into the app's view models and fills a few values that
 * are not sliders from the device service. DriverConfigToModels looks sliders up by code and
 * assigns the Slider objects themselves, so models and device configuration share those instances
 * and an edit through either side shows in both. It also derives flags from slider values and
 * raises the minimum of two resistance sliders to the current stance-phase flexion resistance.
 * NonSliderInfoToModels reads the step count and both service dates through
 * IPelbedorDeviceService, one after another.
 */
using MELTAZA.LANLEBEX.Storage.Core;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;
using System.Linq;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Models;

namespace PELBEDOR.Core.Portable.Services
{
    public class PelbedorModelManager : IModelManager
    {
        readonly IUserInformationModel userInformationModel;
        private readonly ICalibrationModel calibrationModel;
        private readonly IStancePhaseModel stancePhaseModel;
        private readonly IOptimizationOfLevelWalkingModel optimizationOfLevelWalkingModel;
        private readonly IGeneralSettingsModel generalSettingsModel;
        private readonly IMyModesModel myModesModel;
        private readonly ICockpitAppConfigurationModel cockpitModel;
        private readonly IStorageService storageService;
        private readonly IUserManagementService userManagementService;

        public PelbedorModelManager(IUserInformationModel userInformationModel, ICalibrationModel calibrationModel,
            IStancePhaseModel stancePhaseModel, IOptimizationOfLevelWalkingModel optimizationOfLevelWalkingModel,
            IGeneralSettingsModel generalSettingsModel, IMyModesModel myModesModel, ICockpitAppConfigurationModel cockpitModel,
            IStorageService storageService, IUserManagementService userManagementService)
        {
            this.userInformationModel = userInformationModel;
            this.calibrationModel = calibrationModel;
            this.stancePhaseModel = stancePhaseModel;
            this.optimizationOfLevelWalkingModel = optimizationOfLevelWalkingModel;
            this.generalSettingsModel = generalSettingsModel;
            this.myModesModel = myModesModel;
            this.cockpitModel = cockpitModel;
            this.storageService = storageService;
            this.userManagementService = userManagementService;
        }

        public async void DriverConfigToModels(UneDevice device)
        {
            // FindSlider yields null for a code the device lacks. Each .Act or .Adj read below
            // then throws NullReferenceException, while a plain assignment stores null.
            userInformationModel.BodyHeight = FindSlider(device, "SL_BDYHGHT");
            userInformationModel.BodyWeight = FindSlider(device, "SL_BDYWGHT");
            // AreUserParamsDefaults keeps the raw Act integer, while the boolean flags here and
            // below are true only for an Act of exactly 1.
            userInformationModel.AreUserParamsDefaults = FindSlider(device, "SL_APPDATA1").Act;
            userInformationModel.Bilateral = FindSlider(device, "SL_BILATERAL").Act == 1;
            userInformationModel.FrontAngle = FindSlider(device, "SL_FRONTANG");
            userInformationModel.KneeExtensionAngle = FindSlider(device, "SL_KNEXTANG");
            userInformationModel.KneeToGroundDistance = FindSlider(device, "SL_KNGND");

            calibrationModel.IsSuccessfullyCalibrated = FindSlider(device, "SL_APPDATA2").Act == 1;
            calibrationModel.LowerLegInclinationWhileStanding = FindSlider(device, "SL_RACALIB");

            stancePhaseModel.StancePhaseFlexResistance = FindSlider(device, "SL_STF");
            stancePhaseModel.SittingFunction = FindSlider(device, "SL_SITFUN");
            stancePhaseModel.StandingFunction = FindSlider(device, "SL_STNCFUN");
            // The stored type is one less than Act, so an Act of 1 becomes 0.
            stancePhaseModel.StandingFunctionType = FindSlider(device, "SL_STNCFUNTYPE").Act - 1;
            // Relies on SittingFunction and StandingFunction being assigned just above. An Adj of
            // -1 sets the matching deactivated flag.
            stancePhaseModel.SittingFuncWasDeactivatedByTheUser = stancePhaseModel.SittingFunction.Adj == -1;
            stancePhaseModel.StandingFuncWasDeactivatedByTheUser = stancePhaseModel.StandingFunction.Adj == -1;
            stancePhaseModel.FeedbackSwpEnabled = FindSlider(device, "SL_SWUFDBCK").Act == 1;

            optimizationOfLevelWalkingModel.YieldingFlexionResistance = FindSlider(device, "SL_STFPLUS");
            // Stance-phase flexion resistance must be loaded first, because its Act becomes this
            // slider's Min and Act is raised to it if lower. For example, STF Act 40 with STFPLUS
            // Act 30 gives Min 40 and Act 40. This also changes the device's own slider object.
            optimizationOfLevelWalkingModel.YieldingFlexionResistance.Min = stancePhaseModel.StancePhaseFlexResistance.Act;
            if (optimizationOfLevelWalkingModel.YieldingFlexionResistance.Act < optimizationOfLevelWalkingModel.YieldingFlexionResistance.Min)
            {
                optimizationOfLevelWalkingModel.YieldingFlexionResistance.Act =
                    optimizationOfLevelWalkingModel.YieldingFlexionResistance.Min;
            }
            optimizationOfLevelWalkingModel.ExtensionResistance = FindSlider(device, "SL_STE");
            optimizationOfLevelWalkingModel.MaxSwingFunctionAngle = FindSlider(device, "SL_SWFTA");

            generalSettingsModel.FeedbackVolume = FindSlider(device, "SL_VOL");
            generalSettingsModel.FeedbackPitch = FindSlider(device, "SL_PITCH");
            generalSettingsModel.FlexionResistanceInSecurityMode = FindSlider(device, "SL_SFTYF");
            // Same floor as for YieldingFlexionResistance: the security-mode resistance may not
            // start below the stance-phase flexion resistance Act.
            generalSettingsModel.FlexionResistanceInSecurityMode.Min = stancePhaseModel.StancePhaseFlexResistance.Act;
            if (generalSettingsModel.FlexionResistanceInSecurityMode.Act < generalSettingsModel.FlexionResistanceInSecurityMode.Min)
            {
                generalSettingsModel.FlexionResistanceInSecurityMode.Act =
                    generalSettingsModel.FlexionResistanceInSecurityMode.Min;
            }

            myModesModel.BaseDampingInMyMode = FindSlider(device, "SL_MYBASE");
            myModesModel.BaseDampingGainInMyMode = FindSlider(device, "SL_MYGAIN");

            // Name and language come straight from the device configuration, not from sliders.
            cockpitModel.ComponentName = device.Name;
            cockpitModel.CockpitAppLanguage = device.Language;
        }

        /// <summary>
        /// Each await finishes before the next starts. The service calls get no timeout arguments,
        /// and an exception leaves the later properties unset.
        /// </summary>
        public async Task NonSliderInfoToModels(IPelbedorDeviceService service)
        {
            generalSettingsModel.OverallStepCount = await service.GetOverallStepCountAsync();
            generalSettingsModel.LastServiceDate = await service.GetLastServiceDateAsync();
            generalSettingsModel.InitialOpertionDate = await service.GetInitialOperationDateAsync();
        }

        /// <summary>
        /// First slider whose Code matches exactly by ordinal, case-sensitive comparison, or null
        /// when none matches.
        /// </summary>
        private static Slider FindSlider(UneDevice device, string code)
            => device.AllSliders.Values.FirstOrDefault(e => e.Code.Equals(code));
    }
}
