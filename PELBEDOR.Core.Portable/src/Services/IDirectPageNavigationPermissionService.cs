/*
 * Lists the pages open for direct navigation, tracks flags for valid user parameters and
 * calibration, and raises an event when permissions change.
 */
using System;
using System.Collections.Generic;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IDirectPageNavigationPermissionService
    {
        event EventHandler PermissionsChanged;

        List<string> GetActivePages();

        bool ValidUserParametersAreSet { get; set; }

        bool IsCalibrated { get; set; }
    }
}
