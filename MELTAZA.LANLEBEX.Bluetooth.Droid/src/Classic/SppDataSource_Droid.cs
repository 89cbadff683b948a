/*
 * Wraps one Android BluetoothDevice as a serial data source over an RFCOMM socket. StartAsync
 * creates the connect task, and Connect starts a dedicated thread. That thread opens the socket,
 * choosing between a reflection-based and the public socket API and caching the working choice in
 * shared preferences, then loops reading into a buffer and raising BytesReceived. SetState is
 * where status changes, and each change also settles any pending connect or disconnect task.
 * StopAsync closes the socket; its task completes only when the read loop's error path reaches
 * ConnectionLost and sets Disconnected.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Java.IO;
using Java.Lang;
using Java.Lang.Reflect;
using Java.Util;
using MELTAZA.LANLEBEX.Bluetooth.Classic;
using MELTAZA.LANLEBEX.Bluetooth.Events;
using MELTAZA.LANLEBEX.Bluetooth.Exceptions;
using MELTAZA.LANLEBEX.Core;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using Thread = System.Threading.Thread;

namespace MELTAZA.LANLEBEX.Bluetooth.Droid.Classic
{
    public class SppDataSource_Droid : IBluetoothSppDataSource
    {
        /// <summary>
        /// Shared-preferences key that holds the cached ConnectionMethod as an int.
        /// </summary>
        private const string CONNECTION_METHOD_KEY = "connection_method";
        private const string SPP_UUID = "00001101-0000-1000-8000-00805f9b34fb";
        /// <summary>
        /// Service UUID passed to the service-record socket factories; it is parsed once and shared
        /// by all instances.
        /// </summary>
        private static readonly UUID sppUuid = UUID.FromString(SPP_UUID);

        private static readonly string TAG = "BluetoothService";
        private readonly BluetoothAdapter adapter;

        private readonly BluetoothBroadcastReceiver pairingReceiver;
        private readonly ISharedPreferences sharedPreferences;
        private readonly ITrace trace;
        /// <summary>
        /// Pending StartAsync result. It is replaced on each StartAsync and settled either from
        /// SetState or directly by the connect thread.
        /// </summary>
        private TaskCompletionSource<bool> connectResultToken;
        private Thread connectThread;

        private BluetoothDevice device;
        /// <summary>
        /// Pending StopAsync result; it completes only on a later SetState(Disconnected).
        /// </summary>
        private TaskCompletionSource<bool> disconnectResultToken;

        private Stream outStream;
        /// <summary>
        /// Set when a bond-state change reports Error and reset before each connect attempt. It is
        /// checked after the attempts to fault the connect task.
        /// </summary>
        private bool pinCodeEntryDialogCanceled;

        private BluetoothSocket socket;

        public SppDataSource_Droid(BluetoothDevice dev)
        {
            this.device = dev;
            this.Name = dev.Name;

            this.adapter = BluetoothAdapter.DefaultAdapter;
            this.Status = DataSourceStatus.Disconnected;

            trace = DIProvider.Container.Resolve<ITrace>();

            sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

            this.pairingReceiver = new BluetoothBroadcastReceiver();
            this.pairingReceiver.AuthorizationRequestReceived += this.PairingReceiverOnAuthorizationRequestReceived;
            this.pairingReceiver.DeviceBondingStateChanged += this.PairingReceiverOnDeviceBondingStateChanged;
        }

        public event EventHandler BluetoothBondingCorrupt;
        public event EventHandler<DeviceBondStateChangedEventArgs> BluetoothBondingStateChanged;
        public event BytesReceivedEventHandler BytesReceived;
        public event BytesSentEventHandler BytesSent;
        public event EventHandler<BluetoothAuthorizationRequestEventArgs> DeviceAuthorizationRequest;
        public event StatusChangedEventHandler StatusChanged;

        public DataSourceStatus Status { get; private set; }

        public string Address
        {
            get => device.Address; 
            set => throw new NotSupportedException();
        }

        public BluetoothBondState BluetoothBondState => device.BondState.ToBluetoothBondState();
        public string Name { get; set; }
        public object Parameter { get; set; }

        /// <summary>
        /// Writes the first uiSize bytes of bytes and raises BytesSent. Any exception is logged and
        /// swallowed, so callers get no failure signal. This includes the one from a null outStream
        /// before a connection exists.
        /// </summary>
        public void SendBytes(byte[] bytes, uint uiSize)
        {
            try
            {
                if (LogCommunication)
                {
                    trace?.LogLine("Send: "+ string.Join(" ", bytes.Select(x =>x.ToString("X2"))), TAG);
                }

                this.outStream.Write(bytes, 0, (int) uiSize);
                this.BytesSent?.Invoke(this, bytes, uiSize);
            }
            catch (Exception ex)
            {
                trace?.LogError("Exception during write", TAG);
                trace?.LogException(ex, TAG);
            }
        }

        /// <summary>
        /// The returned task is settled by state changes: it succeeds on Connected and faults on
        /// Disconnected or Failure. If Connect throws, SetState(Failure) faults the task before the
        /// exception reaches the caller.
        /// </summary>
        public Task StartAsync()
        {
            connectResultToken = new TaskCompletionSource<bool>();
            Connect(device);
            return connectResultToken.Task;
        }

        public Task StopAsync()
        {
            // When already disconnected there is nothing to wait for, and no task is created.
            if (this.Status == DataSourceStatus.Disconnected)
            {
                return Task.CompletedTask;
            }

            disconnectResultToken = new TaskCompletionSource<bool>();

            // Closing the socket makes the blocked read in the connect thread fail. Its
            // ConnectionLost call sets Disconnected, which completes this task. With no socket,
            // the task stays pending until some later SetState(Disconnected).
            this.socket?.Close();
            return disconnectResultToken.Task;
        }

        public BluetoothDataType ConnectionType => BluetoothDataType.SPP;
        
        [Obsolete("This doesn't work well on Android and shouldn't be used")]
        public bool AuthorizeDevice(string code = null)
        {
            if (code == null)
            {
                return device.SetPairingConfirmation(true); // Pairing code got already confirmed
            }

            return device.SetPin(Encoding.UTF8.GetBytes(code));
        }

        public bool LogCommunication { get; set; }

        /// <summary>
        /// Stored by numeric value in shared preferences, so the numbers must stay stable.
        /// </summary>
        public enum ConnectionMethod
        {
            Unknown = 0,
            Reflection = 1,
            Official = 2
        }

        public bool UseInsecureRfcommSocket { get; set; }

        public override string ToString()
        {
            return Name + "(" + this.Address + ")";
        }

        /// <summary>
        ///     Finish an outstanding connect task
        /// </summary>
        private void CompleteAsyncConnect()
        {
            if (connectResultToken != null && !connectResultToken.Task.IsCompleted)
            {
                // Connected succeeds the task. Disconnected, or any other settled state such as
                // Failure, faults it. Connecting and Disconnecting leave it pending, and nothing
                // changes once the task has completed.
                if (this.Status == DataSourceStatus.Connected)
                {
                    connectResultToken.TrySetResult(true);
                }
                else if (this.Status == DataSourceStatus.Disconnected)
                {
                    connectResultToken.TrySetException(
                                                       new BluetoothConnectionFailedException());
                }
                else if ((this.Status != DataSourceStatus.Disconnecting) && (this.Status != DataSourceStatus.Connecting))
                {
                    connectResultToken.TrySetException(
                                                       new BluetoothConnectionFailedException());
                }
            }
        }

        /// <summary>
        /// Only Disconnected completes the stop task; every other state leaves it pending.
        /// </summary>
        private void CompleteAsyncDisconnect()
        {
            if (disconnectResultToken != null && !disconnectResultToken.Task.IsCompleted)
            {
                if (this.Status == DataSourceStatus.Disconnected)
                {
                    disconnectResultToken.TrySetResult(true);
                }
            }
        }

        /// <summary>
        /// Registers the pairing receiver and sets Connecting before the thread starts, so the
        /// connect task stays pending until the thread settles it. A connect thread that is already
        /// running only triggers a warning; a new thread is started regardless.
        /// </summary>
        private void Connect(BluetoothDevice targetDevice)
        {
            try
            {
                if (connectThread != null)
                {
                    trace?.LogWarning("Connection already in progress");
                }

                pairingReceiver.RegisterReceiver();

                trace?.LogInfo("Connecting to: " + targetDevice, TAG);

                SetState(DataSourceStatus.Connecting);

                device = targetDevice;

                connectThread = new Thread(ConnectToDeviceThread);
                connectThread.Name = "BTConnectThread";
                connectThread.Start();
            }
            catch (Exception e)
            {
                trace?.LogException(e);
                SetState(DataSourceStatus.Failure);
                throw;
            }
        }

        /// <summary>
        /// Clearing connectThread here is what lets the next Connect skip its warning. The receiver
        /// is unregistered after the status change has reached listeners.
        /// </summary>
        private void ConnectionLost()
        {
            SetState(DataSourceStatus.Disconnected);
            pairingReceiver.UnregisterReceiver();

            connectThread = null;
        }

        /// <summary>
        /// Runs as the body of BTConnectThread. ConnectWithMethod returns already-completed tasks,
        /// so each await continues synchronously. The whole method, including the blocking read
        /// loop, therefore stays on this thread.
        /// </summary>
        private async void ConnectToDeviceThread()
        {
            if (device == null)
            {
                trace?.LogWarning("No device specified", TAG);
                this.ConnectionLost();
                throw new NullReferenceException();
            }

            bool success = false;
            // On API level 21 (Lollipop) and later, the public API is always used. Below that, the
            // cached method is read, defaulting to Unknown on first use.
            var savedConnectionMethod = (ConnectionMethod) (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? (int) ConnectionMethod.Official : sharedPreferences.GetInt(CONNECTION_METHOD_KEY, (int)ConnectionMethod.Unknown));

            // Reflection is tried first and Official second. Whichever connects first is saved so
            // that later connects skip detection; nothing is saved if both fail.
            if (savedConnectionMethod == ConnectionMethod.Unknown)
            {
                // Auto detect best connection method

                trace?.LogInfo("Detecting connection method", TAG);
                
                success = await ConnectWithMethod(ConnectionMethod.Reflection);
                if (success)
                {
                    trace?.LogInfo("Using connecting method Reflection", TAG);
                    var editor = sharedPreferences.Edit();
                    editor.PutInt(CONNECTION_METHOD_KEY, (int) ConnectionMethod.Reflection);
                    editor.Commit();
                }
                else
                {
                    success = await ConnectWithMethod(ConnectionMethod.Official);
                    if (success)
                    {
                        trace?.LogInfo("Using connecting method Official", TAG);
                        var editor = sharedPreferences.Edit();
                        editor.PutInt(CONNECTION_METHOD_KEY, (int) ConnectionMethod.Official);
                        editor.Commit();
                    }
                }
            }
            else
            {
                // Use cache best connection method
                success = await ConnectWithMethod(savedConnectionMethod);
            }

            // A cancelled PIN entry faults the connect task first. After that, neither the generic
            // failure below nor a later Connected change alters the task.
            if (pinCodeEntryDialogCanceled && !UseInsecureRfcommSocket) // Insecure Sockets don't require auth
            {
                connectResultToken?.TrySetException(new BluetoothPinEntryCancleledException());
            }
            
            if (!success)
            {
                connectResultToken?.TrySetException(new BluetoothConnectionFailedException());
                trace?.LogInfo("Couldn't establish a Bluetooth SPP connection", TAG);
                this.ConnectionLost();
                return;
            }

            // The same buffer is reused for every read. BytesReceived handlers get it together
            // with the valid byte count and must copy the data before returning. Example: a 5-byte
            // packet arrives as buffer with count 5, and bytes past index 4 are left over from
            // earlier reads.
            var buffer = new byte[1024];
            var inStream = this.socket.InputStream;
            this.outStream = this.socket.OutputStream;
            
            SetState(DataSourceStatus.Connected);
            
            while (true)
            {
                try // Read from the InputStream
                {
                    var bytes = inStream.Read(buffer, 0, buffer.Length);
                    
                    if (LogCommunication)
                    {
                        trace?.LogLine("Rec: "+ string.Join(" ", buffer.Take(bytes).Select(x =>x.ToString("X2"))), TAG);
                    }
                    
                    this.BytesReceived?.Invoke(this, buffer, (uint) bytes);
                }
                catch (Java.IO.IOException)
                {
                    trace?.LogInfo("Socket disconnected", TAG);
                    this.socket.Close();
                    this.ConnectionLost();
                    break;
                }
            }
        }

        /// <summary>
        /// Blocks in socket.Connect on the calling thread and returns a completed task. With
        /// Reflection, the non-public createRfcommSocket is invoked with argument 1; if that
        /// throws, the UUID-based factory is used instead. UseInsecureRfcommSocket selects the
        /// insecure or the secure factory. Any failure closes the socket and yields false.
        /// </summary>
        private Task<bool> ConnectWithMethod(ConnectionMethod method)
        {
            pinCodeEntryDialogCanceled = false;
            try
            {
                trace?.LogInfo("Connecting using: " + method, TAG);

                if (method == ConnectionMethod.Reflection)
                {
                    try
                    {
                        var m = device.Class.GetMethod("createRfcommSocket", Integer.Type);
                        socket = (BluetoothSocket) m.Invoke(device, 1);
                    }
                    catch
                    {
                        if (UseInsecureRfcommSocket)
                        {
                            socket = device.CreateInsecureRfcommSocketToServiceRecord(sppUuid);
                        }
                        else
                        {
                            socket = device.CreateRfcommSocketToServiceRecord(sppUuid);
                        }
                    }
                }
                else if (method == ConnectionMethod.Official)
                {
                    if (UseInsecureRfcommSocket)
                    {
                        socket = device.CreateInsecureRfcommSocketToServiceRecord(sppUuid);
                    }
                    else
                    {
                        socket = device.CreateRfcommSocketToServiceRecord(sppUuid);
                    }
                }

                if (device.BondState != Android.Bluetooth.Bond.Bonded)
                {
                    adapter.StartDiscovery();
                }

                // Discovery is cancelled before the blocking Connect in every case, because an
                // ongoing discovery slows RFCOMM connection setup.
                adapter.CancelDiscovery();
                this.socket.Connect();

                return Task.FromResult(true);
            }

            catch (Exception ex)
            {
                trace?.LogError("Exception in Bluetooth connection", TAG);
                trace?.LogException(ex, TAG);
                socket?.Close();

                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Forwards only requests whose source address is this device's. The forwarded args name
        /// this data source rather than reusing the received args.
        /// </summary>
        private void PairingReceiverOnAuthorizationRequestReceived(object sender, BluetoothAuthorizationRequestEventArgs e)
        {
            if (device.Address.Equals(e.SourceAddress))
            {
                DeviceAuthorizationRequest?.Invoke(this, new BluetoothAuthorizationRequestEventArgs(this, true, true));
            }
        }

        /// <summary>
        /// An Error bond state is taken as a cancelled PIN entry, which the connect thread checks
        /// after its attempts. Every change is forwarded, without an address check.
        /// </summary>
        private void PairingReceiverOnDeviceBondingStateChanged(object sender, DeviceBondStateChangedEventArgs deviceBondStateChangedEventArgs)
        {
            if (deviceBondStateChangedEventArgs.NewState == BluetoothBondState.Error)
            {
                this.pinCodeEntryDialogCanceled = true;
            }

            this.BluetoothBondingStateChanged?.Invoke(this, deviceBondStateChangedEventArgs);
        }

        /// <summary>
        /// Updates Status, then settles any pending connect and disconnect tasks, then raises
        /// StatusChanged. Awaiters of StartAsync or StopAsync may therefore resume before
        /// StatusChanged handlers run.
        /// </summary>
        private void SetState(DataSourceStatus newState)
        {
            trace?.LogInfo("Bluetooth State changed " + Status.ToString() + " -> " + newState.ToString(), TAG);
            this.Status = newState;

            if (this.connectResultToken != null)
            {
                this.CompleteAsyncConnect();
            }
            if (this.disconnectResultToken != null)
            {
                this.CompleteAsyncDisconnect();
            }
            this.StatusChanged?.Invoke(this, newState);
        }
    }
}
