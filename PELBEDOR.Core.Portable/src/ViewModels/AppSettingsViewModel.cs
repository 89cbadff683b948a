/*
 * Lets the user pick weight and length units and saves the choice. When the page appears, the
 * indices come from the current user's stored SessionData if there is one, otherwise from the
 * shared settings model, and are pushed to the bound properties. The Set command copies the bound
 * indices back into the model and, when there is a registered user and a session record, saves
 * them. It then goes back, or, for a logged-in user choosing units for the first time, moves on to
 * device management.
 */
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Storage.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class AppSettingsViewModel : ControlTemplateViewModel
    {
        private readonly IAppSettingsModel _appSettingsModel;
        /// <summary>
        /// Session record of the registered user, read on appearing; null when none is stored, in
        /// which case Set skips all database writes.
        /// </summary>
        private SessionData _currentSessionData;
        private readonly IStorageService _storageService;
        private readonly IUserManagementService _userManagementService;
        private readonly IOBNavigationService _navService;
        private RelayCommand _appSettingsSetCommand;
        private int _weightUnitIndex;
        private int _lengthUnitIndex;
        public Action OnAppearing { get; set; }

        public AppSettingsViewModel(IAppSettingsModel appSettingsModel, ITranslator translator, IBurgerMenuStatesService burgerMenuStates, IStorageService storageService, IUserManagementService userManagementService, IOBNavigationService navService)
            : base(translator, burgerMenuStates)
        {
            _appSettingsModel = appSettingsModel;
            _storageService = storageService;
            _userManagementService = userManagementService;
            _navService = navService;
            this.translator = translator;
            this.burgerMenuStates = burgerMenuStates;
            // The page calls this on appearing; InitPageAsync catches its own exceptions, so
            // nothing escapes the async lambda.
            OnAppearing = async () => await InitPageAsync();
        }

        private async Task InitPageAsync()
        {
            try
            {
                _currentSessionData =
                                await _storageService.ReadFromDatabaseAsync<SessionData>(v => v.Id == _userManagementService.CurrentlyRegisteredUserId);
                // The setters return early on equal values, so setting -1 first forces a
                // PropertyChanged later even when the index is unchanged; e.g. an index already at
                // 2 goes 2 → -1 → 2 and the view is told to reselect it.
                WeightUnitIndex = -1;
                LengthUnitIndex = -1;
                if (_currentSessionData != null)
                {
                    // Stored per-user values override the model; without a session record the
                    // model's current values are shown as they are.
                    _appSettingsModel.WeightUnitIndex = _currentSessionData.WeightUnitIndex;
                    _appSettingsModel.LengthUnitIndex = _currentSessionData.LengthUnitIndex;
                }
                WeightUnitIndex = _appSettingsModel.WeightUnitIndex;
                LengthUnitIndex = _appSettingsModel.LengthUnitIndex;
            }
            catch (SQLite.SQLiteException ex)
            {
                // Failures are only reported; the indices keep whatever was set before the throw,
                // which may be -1.
                Analytics.TrackEvent("InitPageAsync SQLiteException " + ex.Message);
                Crashes.TrackError(ex);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("InitPageAsync " + e.Message);
                Crashes.TrackError(e);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Needed for View")]
        public List<string> WeightUnitOptions => _appSettingsModel.WeightUnitOptions;

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Needed for View")]
        public List<string> LengthUnitOptions => _appSettingsModel.LengthUnitOptions;

        public int WeightUnitIndex
        {
            get { return _weightUnitIndex; }
            set
            {
                if (_weightUnitIndex == value)
                {
                    return;
                }
                _weightUnitIndex = value;
                RaisePropertyChanged(nameof(WeightUnitIndex));
            }
        }

        public int LengthUnitIndex
        {
            get { return _lengthUnitIndex; }
            set
            {
                if (_lengthUnitIndex == value)
                {
                    return;
                }
                _lengthUnitIndex = value;
                RaisePropertyChanged(nameof(LengthUnitIndex));
            }
        }

        /// <summary>
        /// Created once and cached so RaiseCanExecuteChanged reaches the instance the view is bound
        /// to; enabled only while CanExecuteNavigate is true.
        /// </summary>
        public RelayCommand AppSettingsSetCommand => _appSettingsSetCommand ??= new RelayCommand(ExecuteNavigate, () => CanExecuteNavigate);

        public ICommand WeightUnitChangedCommand => new RelayCommand<int>(ExecuteWeightUnitChange);

        public ICommand LengthUnitChangedCommand => new RelayCommand<int>(ExecuteLengthUnitChange);

        private void ExecuteLengthUnitChange(int selectedIndex)
        {
            LengthUnitIndex = selectedIndex;
        }

        private void ExecuteWeightUnitChange(int selectedIndex)
        {
            WeightUnitIndex = selectedIndex;
        }

        private bool canExecuteNavigate = true;

        public bool CanExecuteNavigate
        {
            get => canExecuteNavigate;

            set
            {
                if (canExecuteNavigate == value)
                {
                    return;
                }

                canExecuteNavigate = value;
                // Makes the bound Set button re-query CanExecute, so it is disabled while a save
                // or navigation runs.
                AppSettingsSetCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task UpdateSessionData()
        {
            if (_currentSessionData == null)
            {
                return;
            }
            await _storageService.WriteToDatabaseAsync(_currentSessionData);
        }

        private async void ExecuteNavigate()
        {
            // Disabling the command first keeps a second tap from starting a parallel save while
            // this one awaits.
            IsBusy = true;
            CanExecuteNavigate = false;
            // The model is updated before any checks, so the choice applies even when nothing gets
            // written to the database.
            _appSettingsModel.WeightUnitIndex = WeightUnitIndex;
            _appSettingsModel.LengthUnitIndex = LengthUnitIndex;
            try
            {
                // Without a registered user or session record the choice lives in the model only
                // and the page just closes.
                if (_userManagementService.CurrentlyRegisteredUser == null || _currentSessionData == null)
                {
                    await _navService.GoBack();
                    IsBusy = false;
                    CanExecuteNavigate = true;
                    return;
                }

                _currentSessionData.WeightUnitIndex = WeightUnitIndex;
                _currentSessionData.LengthUnitIndex = LengthUnitIndex;
                await UpdateSessionData();

                // The first confirmation by a logged-in user saves the flag, so later visits just
                // go back, and continues setup on the device management page.
                if (_userManagementService.LoginState == UserLoginState.LoggedIn &&
                    !_currentSessionData.AppUnitsSettingAlreadySelected)
                {
                    _currentSessionData.AppUnitsSettingAlreadySelected = true;
                    await UpdateSessionData();
                    await _navService.NavigateTo("Manage Devices");
                }
                else
                {
                    await _navService.GoBack();
                }
            }
            catch (Exception e)
            {
                // A failed save or navigation leaves the page open with the Set button enabled.
                Analytics.TrackEvent("ExecuteNavigate " + e.Message);
                Crashes.TrackError(e);
            }

            IsBusy = false;
            CanExecuteNavigate = true;
        }
    }
}
