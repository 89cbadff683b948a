/*
 * Holds a device's sub-devices; Add turns off their alive polling and timeout detection and marks
 * them as children. Add hides the base method, so items added through a base-type reference or
 * Insert skip this.
 */
using System.Collections.ObjectModel;

namespace MELTAZA.LANLEBEX.DeviceRemoting.VirtualDevice
{
    public class VirtualSubDeviceCollection :
        ObservableCollection<VirtualDevice>
    {
        private readonly VirtualDevice parentDevice;

        public VirtualSubDeviceCollection(VirtualDevice parentDevice)
        {
            this.parentDevice = parentDevice;
        }

        public new void Add(VirtualDevice device)
        {
            device.CheckAliveMethod = CheckAliveMethod.None;
            device.AutoDeviceTimeoutDetection = false;
            device.IsSubDevice = true;
            device.ParentDevice = parentDevice;
            base.Add(device);
        }
    }
}
