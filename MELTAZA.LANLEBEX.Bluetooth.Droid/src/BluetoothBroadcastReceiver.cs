/*
 * Listens for system Bluetooth broadcasts and turns each into a typed internal event: adapter
 * state changes, bond state changes, discovered devices, discovery finished and pairing requests.
 * The constructor builds one intent filter for all five actions, and OnReceive dispatches on the
 * intent's action string. RegisterReceiver and UnregisterReceiver attach it to the application
 * context, and IsRegistered stops double registration or unregistration. Android state values are
 * converted to the library's own states through BluetoothExtensions before they are raised.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Runtime;
using MELTAZA.LANLEBEX.Bluetooth.Droid.Classic;
using MELTAZA.LANLEBEX.Bluetooth.Events;
using MELTAZA.LANLEBEX.Bluetooth.Exceptions;
using MELTAZA.LANLEBEX.Core.Trace;
using System;

namespace MELTAZA.LANLEBEX.Bluetooth.Droid
{
  /// <summary>
  /// Carries the raw Android device, unlike the other events, which wrap their data in library
  /// event-args types.
  /// </summary>
  internal delegate void DeviceDiscoveredEventHandler(object sender, BluetoothDevice device);

  sealed class BluetoothBroadcastReceiver : BroadcastReceiver
  {
    internal event EventHandler<BluetoothAuthorizationRequestEventArgs> AuthorizationRequestReceived;
    internal event EventHandler<BluetoothStateChangedEventArgs> BluetoothAdapterStateChanged;

    internal event EventHandler<DeviceBondStateChangedEventArgs> DeviceBondingStateChanged;
    internal event DeviceDiscoveredEventHandler DeviceDiscovered;
    internal event EventHandler DeviceDiscoveryFinished;

    internal bool IsRegistered { get; private set; }
    private readonly IntentFilter broadcastFilter;
    private readonly Core.Trace.ITrace trace;

    internal BluetoothBroadcastReceiver() {

      // Resolved once at construction; the null-conditional calls in OnReceive skip logging if the
      // container yields null.
      this.trace = Core.DIProvider.Container.Resolve<Core.Trace.ITrace>();

      broadcastFilter = new IntentFilter(BluetoothDevice.ActionBondStateChanged);
      broadcastFilter.AddAction(BluetoothAdapter.ActionStateChanged);
      broadcastFilter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
      broadcastFilter.AddAction(BluetoothDevice.ActionFound);
      broadcastFilter.AddAction(BluetoothDevice.ActionPairingRequest);
    }

    public override void OnReceive(Context context, Intent intent) {

      var action = intent.Action;
      if(action == BluetoothDevice.ActionFound) {
        // The device is passed on as delivered, without a null check.
        var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
        OnDeviceDiscovered(device);
      }
      else if(action == BluetoothAdapter.ActionDiscoveryFinished) {
        OnDeviceDiscoveryFinished();
      }
      else if(action == BluetoothDevice.ActionBondStateChanged) {
        var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
        // -1 is the fallback when an extra is missing. Cast to Bond it matches no enum case, so
        // ToBluetoothBondState reports Unknown.
        var bondState = intent.GetIntExtra(BluetoothDevice.ExtraBondState, -1);
        var previousBondState = intent.GetIntExtra(BluetoothDevice.ExtraPreviousBondState, -1);

        trace?.LogInfo($"Bond state of {device.Address} changed from {previousBondState} to {bondState}");

        OnBondingStateChanged(device, (Bond)previousBondState, (Bond)bondState);
      }
      else if(action == BluetoothAdapter.ActionStateChanged) {
        // A missing extra gives -1, which becomes Unknown; the adapter service stores Unknown but
        // doesn't re-raise it.
        var state = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
        OnStateChanged((State)state);
      }
      else if(action == BluetoothDevice.ActionPairingRequest) {
        trace?.LogInfo("ActionPairingRequest");
        var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
        OnAuthorizationRequestReceived(device);
      }
    }

    /// <summary>
    /// Guarded by IsRegistered, so a repeated call registers only once; UnregisterReceiver mirrors
    /// this.
    /// </summary>
    internal void RegisterReceiver() {
      if(!IsRegistered) {
        Android.App.Application.Context.RegisterReceiver(this, broadcastFilter);
        IsRegistered = true;
      }
    }

    internal void UnregisterReceiver() {
      if(IsRegistered) {
        Android.App.Application.Context.UnregisterReceiver(this);
        IsRegistered = false;
      }
    }

    void OnAuthorizationRequestReceived(BluetoothDevice device) {
      if(AuthorizationRequestReceived != null) {
        // Event args are only built when a handler is attached, and they carry just the device
        // address plus two fixed true flags.
        var authRequestEventArg = new BluetoothAuthorizationRequestEventArgs(device.Address, true, true);
        AuthorizationRequestReceived(this, authRequestEventArg);
      }
    }

    void OnBondingStateChanged(BluetoothDevice device, Bond oldState, Bond newState) {
      // Each event wraps the device in a new SppDataSource_Droid and maps both bond states, so
      // handlers get library types only.
      DeviceBondingStateChanged?.Invoke(this, new DeviceBondStateChangedEventArgs(new SppDataSource_Droid(device), oldState.ToBluetoothBondState(), newState.ToBluetoothBondState()));
    }

    void OnDeviceDiscovered(BluetoothDevice device) {
      DeviceDiscovered?.Invoke(this, device);
    }

    void OnDeviceDiscoveryFinished() {
      DeviceDiscoveryFinished?.Invoke(this, EventArgs.Empty);
    }

    void OnStateChanged(State state) {
      BluetoothAdapterStateChanged?.Invoke(this, new BluetoothStateChangedEventArgs(state.ToBluetoothAdapterState()));
    }
  }
}
