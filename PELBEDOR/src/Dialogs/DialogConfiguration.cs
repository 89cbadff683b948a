/*
 * Builds one dialog service that pairs string keys with dialog view types, then registers it in
 * the default SimpleIoc container. Calls after a registration exists return early, so the method
 * can be called more than once.
 */
using PELBEDOR.Views.Eula;
using PELBEDOR.Views.OpenSourceLicenses;

using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Services;

using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Dialogs
{
    /// <summary> Bundles all dialogs for the application. </summary>
    public class DialogConfiguration
    {
        /// <summary> First initializes on view model locator. </summary>
        public static void InitializeDialogService()
        {
            // If any service is already registered for IOBDialogService, including one not built
            // here, nothing below runs and none of these keys are added.
            if (SimpleIoc.Default.IsRegistered<IOBDialogService>())
            {
                return;
            }

            var dialogService = new OBDialogService();
            dialogService.RegisterDialog("eulaDialog", typeof(EulaDialog));
            dialogService.RegisterDialog("oslDialog", typeof(OslDialog));
            dialogService.RegisterDialog("loginDialog", typeof(LoginDialog));
            dialogService.RegisterDialog("calibrationSucceededDialog", typeof(CalibrationSucceededDialog));
            dialogService.RegisterDialog("cockpitAppConfigTransferDialog", typeof(CockpitAppConfigTransferDialog));
            dialogService.RegisterDialog("connectToDeviceDialog", typeof(ConnectingDialog));
            dialogService.RegisterDialog("progressNotCancelable", typeof(CancelConnectingDialog));

            // The factory returns the instance captured above, so each resolve yields the service
            // holding these key-to-type pairs.
            SimpleIoc.Default.Register<IOBDialogService>(() => dialogService);
        }
    }
}
