using SQLite;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Entities
{
    /// <summary>
    /// A device bound to the app, stored in the app's database. Name is the device's Bluetooth
    /// name, CustomName the name the user gave it.
    /// </summary>
    public class OBDevice
    {
        /// <summary>
        /// The Bluetooth address the device was found under.
        /// </summary>
        [PrimaryKey]
        public string DeviceId { get; set; }

        public string Name { get; set; }

        public string CustomName { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// The device the app works with; at most one device is selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Language caption the device holds for the app (e.g. "deutsch").
        /// </summary>
        public string Language { get; set; }

        public string RulesetVersion { get; set; }

        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Token the device issued when its PIN was accepted; it authenticates later connections.
        /// </summary>
        public byte[] Token { get; set; }
    }
}
