/*
 * Registers the EULA and licence dialogs under string keys with the shared dialog service, which
 * must already be resolvable from the service locator.
 */
using MELTAZA.LANLEBEX.Cockpit.Views.Eula;
using MELTAZA.LANLEBEX.Cockpit.Views.ImprintInfo;
using MELTAZA.LANLEBEX.StandardControls.Services;
using GalaSoft.MvvmLight.Views;
using CommonServiceLocator;
using System;

namespace MELTAZA.LANLEBEX.Cockpit.Services
{
    public class DialogConfiguration
    {
        public static void InitializeDialogs()
        {
            // The as-cast yields null both for another IDialogService type and for a null result,
            // and either case throws below.
            var componentDialogService = ServiceLocator.Current.GetInstance<IDialogService>() as OBDialogService;
            if (componentDialogService == null)
            {
                throw new InvalidCastException("Expected an OBDialogService.");
            }
            componentDialogService.RegisterDialog("eulaDialog", typeof(EulaDialog));
            componentDialogService.RegisterDialog("licencesDialog", typeof(ShowLicencesDialog));
        }
    }
}
