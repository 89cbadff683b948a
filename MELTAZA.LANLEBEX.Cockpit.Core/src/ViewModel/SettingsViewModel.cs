/*
 * Builds the slider list of the current mode each time the page appears. The base class loads the
 * device bar first, then each slider's actual value and adjustment are read from the device and
 * wrapped in a SliderItem. Each SliderItem gets SetAdjustmentAsync as its callback, so changes go
 * back through the driver here and are read back. Failures are logged per slider, without dialogs.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.Vienna.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// The sliders of the current mode, read from the device each time the page appears; a changed
    /// adjustment is sent to the device and read back.
    /// </summary>
    public class SettingsViewModel : DeviceBarViewModelBase
    {
        /// <summary>
        /// Starts as an empty collection so the view has something to bind before the first load.
        /// </summary>
        private ObservableCollection<SliderItem> sliders = new ObservableCollection<SliderItem>();

        public SettingsViewModel(ICockpitDeviceService deviceService, IViennaBluetoothService bluetoothService,
            IDeviceDatabaseService deviceDatabaseService, IDialogServiceAdapter dialogService)
            : base(deviceService, bluetoothService, deviceDatabaseService, dialogService)
        {
        }

        public ObservableCollection<SliderItem> Sliders
        {
            get { return sliders; }
            private set { Set(ref sliders, value); }
        }

        /// <summary>
        /// Run by the view when it appears.
        /// </summary>
        public Action OnAppearing => async () => await LoadSlidersAsync();

        private async Task LoadSlidersAsync()
        {
            await LoadDeviceBarAsync();
            var items = new ObservableCollection<SliderItem>();
            // The view is enabled only when the device service reports the app online.
            ViewEnabled = deviceService.AppIsOnline;
            var mode = CurrentMode();
            // A missing mode, or a mode without sliders, yields an empty list.
            if (mode?.Sliders != null)
            {
                foreach (var slider in mode.Sliders)
                {
                    try
                    {
                        // A slider whose reads throw is logged and left out; the remaining sliders
                        // are still listed.
                        await bluetoothService.Driver.GetSliderActualAsync(slider);
                        await bluetoothService.Driver.GetSliderAdjustmentAsync(slider);
                        items.Add(new SliderItem(slider, SetAdjustmentAsync));
                    }
                    catch (Exception e)
                    {
                        OBTrace.LogException(e, nameof(SettingsViewModel));
                    }
                }
            }

            // The whole collection is replaced once at the end, so the view gets a complete list
            // in one change rather than items one by one.
            Sliders = items;
        }

        private async Task SetAdjustmentAsync(SliderItem item, int value)
        {
            try
            {
                // The adjustment is read back after setting it, so the Slider model holds the
                // device's value; errors are only logged.
                await bluetoothService.Driver.SetSliderAdjustmentAsync(item.Slider, value);
                await bluetoothService.Driver.GetSliderAdjustmentAsync(item.Slider);
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(SettingsViewModel));
            }
        }
    }
}
