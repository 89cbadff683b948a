/*
 * Wraps a Bluetooth device for display. It is built either from a live data source or from a
 * stored last-connected record, and it raises change notifications for its connecting flag.
 */
using System.ComponentModel;
using PELBEDOR.Core.Portable.Models.Entities;
using MELTAZA.LANLEBEX.Bluetooth;

namespace PELBEDOR.Core.Portable.Models {
    public class PelbedorBluetoothManagement : INotifyPropertyChanged {
        private bool isConnecting;
        private readonly IBluetoothDataSource bluetoothDataSource;

        public string Name { get; private set; }
        public string Address { get; private set; }
        public string ProductName { get; private set; }
        public IBluetoothDataSource Source => bluetoothDataSource;

        /// <summary>
        /// Notifies only on a real change, so setting the same value again causes no UI refresh;
        /// the other properties never notify.
        /// </summary>
        public bool IsConnecting {
            get => isConnecting;
            set {
                if (isConnecting == value) {
                    return;
                }

                isConnecting = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnecting)));
            }
        }

        public PelbedorBluetoothManagement(IBluetoothDataSource bluetoothDataSource) {
            this.bluetoothDataSource = bluetoothDataSource;

            this.Name = this.bluetoothDataSource.Name;
            this.Address = bluetoothDataSource.Address;
        }

        /// <summary>
        /// Built from a stored record, the object has a ProductName but its Source stays null; the
        /// other constructor does the reverse.
        /// </summary>
        public PelbedorBluetoothManagement(LastConnectedDevices lastConnectedDevices) {
            this.Name = lastConnectedDevices.Name;
            this.Address = lastConnectedDevices.Address;
            this.ProductName = lastConnectedDevices.ProductName;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
