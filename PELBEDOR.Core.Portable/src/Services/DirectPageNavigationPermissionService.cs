/*
 * Decides which pages may be opened directly, based on the device connection, demo mode and two
 * flags for user parameters and calibration. GetActivePages builds a fresh list on each call from
 * these values. The two flag setters raise PermissionsChanged only when the value actually
 * changes, so listeners can rebuild their list.
 */
using System;
using System.Collections.Generic;

namespace PELBEDOR.Core.Portable.Services
{
    public class DirectPageNavigationPermissionService : IDirectPageNavigationPermissionService
    {
        private bool isCalibrated;
        private bool validUserParametersSet;
        private readonly IPelbedorDeviceService deviceService;
        private readonly IConnectionManager connectionManager;

        public event EventHandler PermissionsChanged;

        public DirectPageNavigationPermissionService(
            IPelbedorDeviceService deviceService,
            IConnectionManager connectionManager)
        {
            this.deviceService = deviceService;
            this.connectionManager = connectionManager;
        }

        /// <summary>
        /// Returns the keys of the pages that may be navigated to directly
        /// </summary>
        public List<string> GetActivePages()
        {
            List<string> directPageAccessPages = new List<string>();

            // Without a connection that can send commands, a running reconnect or demo mode, the
            // list stays empty.
            if (!deviceService.CanSendCommands && !connectionManager.Reconnecting &&
                !deviceService.InDemoMode)
            {
                return directPageAccessPages;
            }

            if (deviceService.CanSendCommands || connectionManager.Reconnecting || deviceService.InDemoMode)
                directPageAccessPages.Add("User Information");

            // Calibration becomes available once the user parameters are valid.
            if (ValidUserParametersAreSet || deviceService.InDemoMode)
                directPageAccessPages.Add("Calibration");

            // && binds tighter than ||, so this reads (calibrated and valid parameters) or demo
            // mode; for example, connected with valid parameters but not calibrated gives only
            // User Information and Calibration.
            if (IsCalibrated && ValidUserParametersAreSet || deviceService.InDemoMode)
            {
                directPageAccessPages.AddRange(new List<string>
                {
                    "Stance Phase",
                    "Optimization of Level Walking",
                    "MyModes",
                    "General Settings",
                    "Cockpit App Configuration",
                    "Data Overview"
                });
            }

            return directPageAccessPages;
        }

        public bool ValidUserParametersAreSet
        {
            get => validUserParametersSet;
            set
            {
                if (validUserParametersSet == value)
                    return;
                validUserParametersSet = value;

                // The event args are null, so listeners get only the sender and must query the
                // service again.
                PermissionsChanged?.Invoke(this, null);
            }
        }

        public bool IsCalibrated
        {
            get => isCalibrated;
            set
            {
                if (isCalibrated == value)
                    return;
                isCalibrated = value;

                PermissionsChanged?.Invoke(this, null);
            }
        }
    }
}
