using System;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    /// <summary>
    /// Contains information derived from devicename
    /// </summary>
    public class UneDeviceName
    {
        /// <summary>
        /// original full name of Bluetooth device 
        /// </summary>
        public string FullName { get; internal set; }

        /// <summary>
        /// type of the device
        /// </summary>
        public UneDeviceType DeviceType { get; internal set; }

        /// <summary>
        /// indicator of simple authentication support
        /// </summary>
        public bool SupportsSimpleAuthentication { get; internal set; }

        /// <summary>
        /// Bluetooth Version (e.g. 4 or 5)
        /// </summary>
        public int BluetoothVersion { get; internal set; }

        /// <summary>
        ///  hardware serial number 
        /// </summary>
        public string SerialNumber { get; internal set; }

        /// <summary>
        /// custom pin code in use
        /// </summary>
        public bool CustomPinCode { get; internal set; }
    }
}
