/*
 * SQLite row recording a previously connected device: its name, address, product name, token bytes
 * and Bluetooth PIN, keyed by an auto-incremented Id.
 */
using SQLite;

namespace PELBEDOR.Core.Portable.Models.Entities
{
    public class LastConnectedDevices
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string ProductName { get; set; }
        public byte[] Token { get; set; }
        public string BluetoothPin { get; set; }
    }
}
