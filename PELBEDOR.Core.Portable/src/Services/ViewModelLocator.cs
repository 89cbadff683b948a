/*
 * Registers the app's view models in the MvvmLight default container and exposes one property per
 * view model for bindings to read. Some properties return the container's instance directly.
 * Others go through GetMethodInjectedInstance, which fetches the instance from the common service
 * locator and then calls its Initialize method with arguments resolved by parameter type. When
 * that locator is backed by this container, which returns the same instance for an unkeyed
 * request, each read of such a property calls Initialize again on the same object.
 */
using System;
using System.Linq;
using System.Reflection;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Core.Portable.Services {
    public class ViewModelLocator {
        #region Construction

        /// <summary>
        /// Registers the concrete types only; SimpleIoc builds each one on first request and
        /// resolves its constructor parameters from the container, so those services must be
        /// registered before a property is read.
        /// </summary>
        public ViewModelLocator() {
            SimpleIoc.Default.Register<CalibrationViewModel>();
            SimpleIoc.Default.Register<UserInformationViewModel>();
            SimpleIoc.Default.Register<StancePhaseViewModel>();
            SimpleIoc.Default.Register<UserLoginViewModel>();
            SimpleIoc.Default.Register<OptimizationOfLevelWalkingViewModel>();
            SimpleIoc.Default.Register<ManageDevicesViewModel>();
            SimpleIoc.Default.Register<BluetoothPinInputViewModel>();
            SimpleIoc.Default.Register<GeneralSettingsViewModel>();
            SimpleIoc.Default.Register<ControlTemplateViewModel>();
            SimpleIoc.Default.Register<MyModesViewModel>();
            SimpleIoc.Default.Register<CockpitAppConfigurationViewModel>();
            SimpleIoc.Default.Register<DataOverviewViewModel>();
            SimpleIoc.Default.Register<ImprintViewModel>();
            SimpleIoc.Default.Register<EulaDisclaimerViewModel>();
            SimpleIoc.Default.Register<OpenSourceLicensesViewModel>();
            SimpleIoc.Default.Register<StatusBarViewModel>();
            SimpleIoc.Default.Register<AppSettingsViewModel>();
            SimpleIoc.Default.Register<CancelDialogViewModel>();
        }

        #endregion

        /// <summary>
        /// Finds methods by exact name through GetRuntimeMethods, which includes inherited and
        /// non-public ones. Overloads count separately, so two Initialize overloads throw, and so
        /// does having none.
        /// </summary>
        public T GetMethodInjectedInstance<T>(string initializer = "Initialize") {
            T instance = ServiceLocator.Current.GetInstance<T>();
            var initMethods = typeof(T).GetRuntimeMethods().Where(method => method.Name == initializer).ToList();
            // This check comes before the null check, so an ambiguous name is reported even though
            // a first match exists.
            if (initMethods.Count > 1) {
                throw new InvalidOperationException($"More then one method of name '{initializer}'");
            }
            var initMethod = initMethods.FirstOrDefault();
            if (initMethod == null) {
                throw new InvalidOperationException($"Method of name '{initializer}' does not exist.");
            }
            // Each parameter is resolved by its type in declaration order: for
            // Initialize(IStorageService storage, ITranslator translator) the array holds the
            // storage service, then the translator. A type the locator cannot resolve makes it
            // throw.
            var arguments = initMethod.GetParameters().Select(par => ServiceLocator.Current.GetInstance(par.ParameterType)).ToArray();
            // Invoke runs the method synchronously; if Initialize is async, the instance is
            // returned before that work completes.
            initMethod.Invoke(instance, arguments);

            return instance;
        }

        #region ViewModels    

        #region Login Page

        /// <summary>
        /// Returned straight from the container with no initialization call.
        /// </summary>
        public UserLoginViewModel UserLoginViewModel => SimpleIoc.Default.GetInstance<UserLoginViewModel>();

        #endregion

        #region Select Device

        public ManageDevicesViewModel ManageDevicesViewModel => SimpleIoc.Default.GetInstance<ManageDevicesViewModel>();

        #endregion

        #region Enter Pin

        public BluetoothPinInputViewModel BluetoothPinInputPageViewModel => SimpleIoc.Default.GetInstance<BluetoothPinInputViewModel>();

        #endregion

        #region User Information

        /// <summary>
        /// Initialize runs again with freshly resolved arguments on every read of this property.
        /// </summary>
        public UserInformationViewModel UserInformationViewModel => GetMethodInjectedInstance<UserInformationViewModel>();

        #endregion

        #region Control Template

        public ControlTemplateViewModel ControlTemplateViewModel => SimpleIoc.Default.GetInstance<ControlTemplateViewModel>();

        #endregion

        #region Calibration

        public CalibrationViewModel CalibrationPageViewModel => GetMethodInjectedInstance<CalibrationViewModel>();

        #endregion

        #region Stance Phase

        public StancePhaseViewModel StancePhaseViewModel => GetMethodInjectedInstance<StancePhaseViewModel>();

        #endregion

        #region Optimization Of Level Walking

        public OptimizationOfLevelWalkingViewModel OptimizationOfLevelWalkingViewModel => GetMethodInjectedInstance<OptimizationOfLevelWalkingViewModel>();

        #endregion

        #region General Settings Page

        public GeneralSettingsViewModel GeneralSettingsViewModel => GetMethodInjectedInstance<GeneralSettingsViewModel>();

        #endregion

        #region My Configurations Page

        public MyModesViewModel MyModesViewModel => GetMethodInjectedInstance<MyModesViewModel>();

        #endregion

        #region Cockpit App Configuration Page

        public CockpitAppConfigurationViewModel CockpitAppConfigurationViewModel => GetMethodInjectedInstance<CockpitAppConfigurationViewModel>();

        #endregion

        #region Data Overview Page

        public DataOverviewViewModel DataOverviewViewModel => GetMethodInjectedInstance<DataOverviewViewModel>();

        #endregion

        #region Imprint Page

        public ImprintViewModel ImprintViewModel => SimpleIoc.Default.GetInstance<ImprintViewModel>();

        #endregion

        #region Usage And Disclaimer Page

        public EulaDisclaimerViewModel EulaDisclaimerViewModel => SimpleIoc.Default.GetInstance<EulaDisclaimerViewModel>();

        #endregion

        #region Open Source Licenses Page

        public OpenSourceLicensesViewModel OpenSourceLicensesViewModel => SimpleIoc.Default.GetInstance<OpenSourceLicensesViewModel>();

        #endregion

        #region App Settings

        public AppSettingsViewModel AppSettingsViewModel => SimpleIoc.Default.GetInstance<AppSettingsViewModel>();

        #endregion

        #region Status Bar

        /// <summary>
        /// Resolved directly on each read; the container returns its one default instance.
        /// </summary>
        public StatusBarViewModel StatusBarViewModel => SimpleIoc.Default.GetInstance<StatusBarViewModel>();

        #endregion

        #region Calibration Overview Page

        /// <summary>
        /// Resolved by interface, so whichever implementation the container maps to
        /// IWizardViewModel is returned.
        /// </summary>
        public IWizardViewModel WizardViewModel => SimpleIoc.Default.GetInstance<IWizardViewModel>();

        #endregion

        #region Dialogs

        public CancelDialogViewModel CancelDialogViewModel => SimpleIoc.Default.GetInstance<CancelDialogViewModel>();

        #endregion

        #endregion
    }
}
