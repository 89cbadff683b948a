/*
 * Wraps the device's default Android Bluetooth adapter behind IBluetoothAdapterService, covering
 * enabling and disabling, location permission, bonded-device listing and bond removal. The
 * constructor snapshots the adapter state and registers a BluetoothBroadcastReceiver. Its
 * adapter-state events keep BluetoothAdapterState current and are re-raised as
 * BluetoothStateChanged. A permission request returns a task that only
 * OnRequestPermissionsResultCallback completes, so the host activity must forward its permission
 * callback here. Bonds are removed by calling the device's removeBond method through Java
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Runtime;
using MELTAZA.LANLEBEX.Bluetooth.Events;
using App = Android.App.Application;

namespace MELTAZA.LANLEBEX.Bluetooth.Droid
{
  public class BluetoothAdapterService_Droid : IBluetoothAdapterService
  {
    public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged;
    private readonly Android.App.Activity mainActivity;
    private readonly BluetoothBroadcastReceiver broadcastReceiver;
    private readonly BluetoothAdapter btAdapter;
    /// <summary>
    /// Replaced on every RequestAccessLocationPermissionAsync call, so the callback completes only
    /// the latest request's task.
    /// </summary>
    private TaskCompletionSource<bool> accessLocationPermissionTcs;
    /// <summary>
    /// Request code sent with RequestPermissions and checked in the callback, so that results of
    /// other permission requests are ignored.
    /// </summary>
    private const int REQUEST_ACCESS_LOCATION_ID = 48;
    private string requiredLocationPermission = Android.Manifest.Permission.AccessCoarseLocation;

    public BluetoothAdapterService_Droid(Android.App.Activity mainActivity) {
      this.mainActivity = mainActivity;
      this.btAdapter = BluetoothAdapter.DefaultAdapter;
      // Initial snapshot only; after this the value changes solely through receiver events.
      this.BluetoothAdapterState = btAdapter.State.ToBluetoothAdapterState();
      broadcastReceiver = new BluetoothBroadcastReceiver();
      broadcastReceiver.BluetoothAdapterStateChanged += BroadcastReceiverOnBluetoothAdapterStateChanged;
      broadcastReceiver.RegisterReceiver();

      // On builds newer than P, fine location replaces the coarse default as the permission that
      // is checked and requested.
      if(Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.P) {
        requiredLocationPermission = Android.Manifest.Permission.AccessFineLocation;
      }
    }

    public bool IsAccessLocationPermissionDefinitelyDenied => 
      !AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(mainActivity, requiredLocationPermission);

    /// <summary>
    /// Only the GPS provider is checked, so a device with just network location enabled reads as
    /// disabled.
    /// </summary>
    public bool IsLocationServiceEnabled => 
      ((LocationManager)mainActivity.GetSystemService(Android.Content.Context.LocationService)).IsProviderEnabled(LocationManager.GpsProvider);

    public bool IsEnabled => btAdapter.IsEnabled;

    /// <summary>
    /// The order is: already on returns true, then a direct Enable call, then the system dialog if
    /// Enable throws. CanEnableBluetooth is the constant true, so the direct call is always tried
    /// first.
    /// </summary>
    public Task<bool> EnableBluetooth() {
      if(btAdapter.IsEnabled)
        return Task.FromResult(true);
      if(!CanEnableBluetooth) {
        return ShowBluetoothEnableDialog();
      }
      try {
        btAdapter.Enable();
      }
      catch {
        return ShowBluetoothEnableDialog();
      }
      // True means the enable request was issued, not that the adapter is already on; the actual
      // switch arrives later through BluetoothStateChanged.
      return Task.FromResult(true);
    }

    public bool DisableBluetooth() => btAdapter.Disable();

    public bool CanEnableBluetooth => true;

    /// <summary>
    /// Starts the system enable-request activity from the application context, which requires
    /// NewTask. It returns false at once without waiting for the user's choice.
    /// </summary>
    public Task<bool> ShowBluetoothEnableDialog() {
      if(btAdapter.IsEnabled)
        return Task.FromResult(true);
      Intent intent = new Intent(BluetoothAdapter.ActionRequestEnable);
      intent.SetFlags(ActivityFlags.NewTask);
      App.Context.StartActivity(intent);
      return Task.FromResult(false);
    }

    public bool HasAccessLocationPermission =>
      AndroidX.Core.Content.ContextCompat.CheckSelfPermission(mainActivity, requiredLocationPermission) == Permission.Granted;
    /// <summary>
    /// Each call creates a fresh TaskCompletionSource before the platform request is issued, so a
    /// fast callback can't hit a stale or null source.
    /// </summary>
    public Task<bool> RequestAccessLocationPermissionAsync() {
      accessLocationPermissionTcs = new TaskCompletionSource<bool>();
      AndroidX.Core.App.ActivityCompat.RequestPermissions(
        mainActivity,
        new[] { requiredLocationPermission },
        REQUEST_ACCESS_LOCATION_ID);
      return accessLocationPermissionTcs.Task;
    }

    /// <summary>
    /// Must be forwarded from the activity's permission callback; otherwise the task from
    /// RequestAccessLocationPermissionAsync never completes. Only the first grant result is read;
    /// an interrupted request, with no results, counts as not granted.
    /// </summary>
    public void OnRequestPermissionsResultCallback(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) {
      if(requestCode == REQUEST_ACCESS_LOCATION_ID) {
        accessLocationPermissionTcs?.TrySetResult(grantResults.Length > 0 && grantResults[0] == Permission.Granted);
      }
    }

    /// <summary>
    /// Re-read from the default adapter on every get; each tuple is (address, name) in that order.
    /// </summary>
    public IList<Tuple<string, string>> BondedDevices {
      get {
        IList<Tuple<string, string>> btDev = new List<Tuple<string, string>>();
        foreach(BluetoothDevice bDev in BluetoothAdapter.DefaultAdapter.BondedDevices)
          btDev.Add(new Tuple<string, string>(bDev.Address, bDev.Name));
        return btDev;
      }
    }

    public BluetoothAdapterState BluetoothAdapterState { get; private set; }

    /// <summary>
    /// Invokes removeBond on the first bonded device whose address matches, ignoring name. It
    /// returns false when no address matches or the reflective call throws.
    /// </summary>
    public bool CanDeleteBondingFromDevice(string name, string address) {
      foreach(BluetoothDevice bDev in BluetoothAdapter.DefaultAdapter.BondedDevices) {
        if(bDev.Address.Equals(address)) {
          try {
            bDev.Class.GetMethod("removeBond", null).Invoke(bDev, null);
            return true;
          }
          catch(Exception) {
            return false;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Opens the system Bluetooth settings screen by explicit component name; name and address are
    /// not used.
    /// </summary>
    public void ShowBluetoothBondingRemovalScreen(string name, string address) {
      ComponentName cn = new ComponentName("com.android.settings", "com.android.settings.bluetooth.BluetoothSettings");
      Intent intent = new Intent(Intent.ActionMain, null);
      intent.AddCategory(Intent.CategoryLauncher);
      intent.SetComponent(cn);
      intent.SetFlags(ActivityFlags.NewTask);
      App.Context.StartActivity(intent);
    }

    /// <summary>
    /// Both name and address must match, and the first matching device is used. The private
    /// overload decides the result.
    /// </summary>
    public bool DeleteBonding(string name, string address) {
      foreach(var bondedDevice in btAdapter.BondedDevices) {
        if(bondedDevice.Name.Equals(name) && bondedDevice.Address.Equals(address)) {
          return DeleteBonding(bondedDevice);
        }
      }
      return false;
    }

    /// <summary>
    /// Unknown is stored in the property but never re-raised, so subscribers only see On or Off.
    /// For example, TurningOff arrives here already mapped to Off.
    /// </summary>
    void BroadcastReceiverOnBluetoothAdapterStateChanged(object sender, BluetoothStateChangedEventArgs state) {
      this.BluetoothAdapterState = state.NewState;
      if(state.NewState != BluetoothAdapterState.Unknown) {
        OnBluetoothStateChanged(this, state.NewState);
      }
    }

    bool DeleteBonding(BluetoothDevice device) {
      try {
        // Reflection returns removeBond's own result without checking it, so true only means the
        // call did not throw.
        device.Class.GetMethod("removeBond", null)
        .Invoke(device, null);
        return true;
      }
      catch {
        return false;
      }
    }

    void OnBluetoothStateChanged(object sender, BluetoothAdapterState state) {
      BluetoothStateChanged?.Invoke(this, new BluetoothStateChangedEventArgs(state));
    }
  }
}
