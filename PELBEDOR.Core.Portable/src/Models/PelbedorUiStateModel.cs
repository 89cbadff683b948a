/*
 * Holds a bindable flag that turns the UI on or off and refuses to turn it on while the connection
 * manager reports reconnecting.
 */
using PELBEDOR.Core.Portable.Services;
using GalaSoft.MvvmLight;

namespace PELBEDOR.Core.Portable.Models {
    public class PelbedorUiStateModel : ViewModelBase, IUIStateModel {
        private readonly IConnectionManager connectionManager;

        private bool isUiEnabled;
        public bool IsUIEnabled {
            get => this.isUiEnabled;
            set {
                if (this.isUiEnabled == value) {
                    return;
                }

                // Disabling always goes through, but enabling during a reconnect is dropped
                // silently with no notification.
                if (value && connectionManager.Reconnecting) {
                    return;
                }

                this.isUiEnabled = value;
                this.RaisePropertyChanged("IsUIEnabled");
            }
        }

        public PelbedorUiStateModel(IConnectionManager connectionManager) {
            this.connectionManager = connectionManager;

            IsUIEnabled = true;
        }
    }
}
