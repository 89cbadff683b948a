/*
 * Builds a PDF of the data overview from demo-filled models and checks that its text holds values
 * from that overview. CreatePdf_WritesTheOverviewValues registers the translator and trace service
 * only where none exist, and removes only those in a finally block. CreatePdf loads the demo
 * configuration into the models, sets two values, renders the overview with ExportHelperService
 * and reads the words back with PdfPig.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Core.Trace;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using Xunit;

namespace Tests.Pelbedor
{
    /// <summary>
    /// The data overview export: the PDF holds the values of the overview.
    /// </summary>
    [Collection("Forms")]
    public class ExportPdfTests
    {
        [Fact]
        public async Task CreatePdf_WritesTheOverviewValues()
        {
            // The services the app registers at start, for this test only.
            var translator = new Translator();
            // Registers only services that are missing, so registrations made by other tests in
            // the collection stay untouched.
            var registerTranslator = !SimpleIoc.Default.IsRegistered<ITranslator>();
            var registerTrace = !SimpleIoc.Default.IsRegistered<ITrace>();
            if (registerTranslator)
                SimpleIoc.Default.Register<ITranslator>(() => translator);
            if (registerTrace)
                SimpleIoc.Default.Register<ITrace>(() => Recorder<ITrace>.Create().Instance);
            try
            {
                await CreatePdf(translator);
            }
            finally
            {
                // Removes only what this test registered.
                if (registerTranslator)
                    SimpleIoc.Default.Unregister<ITranslator>();
                if (registerTrace)
                    SimpleIoc.Default.Unregister<ITrace>();
            }
        }

        private static async Task CreatePdf(Translator translator)
        {

            // The models are filled from the demo configuration, as demo mode fills them.
            var device = new PelbedorDeviceService(new PelbedorAdminDeviceDriver()) { InDemoMode = true };
            await device.AuthenticateAndLoadConfig();
            var userInformation = new UserInformationModel(translator);
            var stancePhase = new StancePhaseModel(translator);
            var levelWalking = new OptimizationOfLevelWalkingModel();
            var generalSettings = new GeneralSettingsModel();
            var cockpit = new CockpitAppConfigurationModel();
            new PelbedorModelManager(userInformation, new CalibrationModel(), stancePhase, levelWalking, generalSettings, new MyModesModel(), cockpit, null, null)
                .DriverConfigToModels(device.DriverConfig);
            // Distinct values set after loading, so the checks below prove the PDF reads the live
            // model values.
            userInformation.BodyHeight.Act = 181;
            stancePhase.StancePhaseFlexResistance.Act = 42;

            var overview = new DataOverviewViewModel(null, translator, userInformation, stancePhase, levelWalking, generalSettings, null, null, cockpit,
                null, null, null, null, null, null, new TextParsingService(translator), null, null, null, device, new AppSettingsModel(translator), null, null, null)
            {
                ProductName = "Orthosis 17KO1",
                SerialNumber = "SN4711"
            };

            // The PDF is saved into memory and closed, so PdfPig can read it from the resulting
            // bytes.
            var document = new ExportHelperService().CreatePdf(overview);
            var file = new MemoryStream();
            document.Save(file);
            document.Close(true);

            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(file.ToArray()))
            {
                // Joins the words of every page with single spaces, so a label and its value can
                // be matched as one phrase.
                var text = string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
                Assert.Contains("SN4711", text);
                Assert.Contains("Orthosis 17KO1", text);
                Assert.Contains("OB_17KO1", text);
                // The label is looked up through the translator, so the check holds in whatever
                // language the translator is set to.
                Assert.Contains(translator.Translate("ph_body_height") + " 181 cm", text);
                Assert.Contains(translator.Translate("sldr_flexion_resistance") + " 42", text);
            }
        }
    }
}
