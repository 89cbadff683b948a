using System;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// The selected device and what it supports; online means connected and authenticated.
    /// </summary>
    public interface ICockpitDeviceService
    {
        event EventHandler<bool> AppIsOnlineStateChanged;

        event EventHandler SelectedDeviceChanged;

        event EventHandler CurrentlySelectedModeIndexChanged;

        bool AppIsOnline { get; }

        int CurrentlySelectedModeIndex { get; }

        bool StatesSupportedByDevice { get; }

        bool HeelheightStateSupportedByDevice { get; }

        /// <summary>
        /// The selected device; read from the database when asked or when none is held yet.
        /// </summary>
        Task<OBDevice> GetSelectedDevice(bool reload);

        bool CurrentModeIsSafetyMode();

        bool SettingsSupportedByDevice();

        bool FunctionsSupportedByDevice();

        bool FunctionsSupportedByMode(int modeIndex);
    }
}
