/*
 * Wraps one Android Bluetooth LE device as a GATT client that connects, sets up a receive and a
 * send characteristic, writes data in packets and hands incoming text to readers. A connection
 * moves through TryConnect, OnConnectionStateChange, an MTU request, OnMtuChanged, service
 * discovery and SetUpPipes, which finally reports Connected or Bonding. SendData and SendStream
 * hold the writing semaphore for a whole send, and WritePacket waits on sendingCompletionSource
 * for one write at a time until a write callback or a disconnect completes it. WaitTillNotBusy and
 * OnCharacteristicChanged share statusPending, cutterStatus and busyStatusSemaphore to poll the
 * device's status. Other incoming text is posted to the mailbox that replyTo names, and each
 * caller reads its own mailbox through ReadAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Timers;
using Android.Bluetooth;
using Android.App;
using Android.Content;
using Java.IO;
using Java.Util;
using Android.OS;
using Android.Runtime;
using System.Text;
using System.Threading.Tasks;
using DraveBex.BluetoothLE;
using Android.Bluetooth.LE;
using Xamarin.Essentials;
using System.Collections.Concurrent;

namespace DraveBex.Droid
{
    /// <summary>
    /// Passed to ConnectGatt as its own callback object, so the link, write, read and RSSI events
    /// all arrive in the overrides below.
    /// </summary>
    public class BRADETOBluetoothDevice : BluetoothGattCallback, ISRTBluetoothDevice
    {


        public string Name { get; private set; }
        /// <summary>
        /// Taken from the wrapped BluetoothDevice's Address property.
        /// </summary>
        public string UID { get => MyDevice.Address; }
        /// <summary>
        /// Looks only at the calling flow's mailbox; text routed to another caller's mailbox does
        /// not count here.
        /// </summary>
        public bool DataAvailable => Own.Queue.Count > 0;

        /// <summary>
        /// The setter caps the value at maxMtu - 3, as an ATT write spends 3 bytes of the MTU on
        /// its header. Before any MTU change maxMtu is 20, so setting 64 gives 17; after a 483 MTU,
        /// setting 512 gives 480.
        /// </summary>
        public int MaximumWriteValueLength
        {
            get => transmitMaxPacketSize;
            set => transmitMaxPacketSize = Math.Min(maxMtu - 3, value);
        }

        /// <summary>
        /// A link-level flag set in OnConnectionStateChange; it turns true as soon as the link is
        /// up, before MTU exchange and pipe setup, so it can be true while GetState still reports
        /// Connecting.
        /// </summary>
        bool ISRTBluetoothDevice.IsConnected => isConnected;

        /// <summary>
        /// Takes effect only between packets of a chunked SendData, and each SendData resets it to
        /// false when it starts.
        /// </summary>
        public void StopSend()
        {
            stop = true;
        }

        #region BTSetup
        private UUID CAMEO3_Upstream_UUID = UUID.FromString("8DCF199A-30E7-4bd4-BEB6-BEB57DCA866C");
        private UUID CAMEO3_Downstream_UUID = UUID.FromString("6D92661D-F429-4d67-929B-28E7A9780912");
        private UUID CAMEO3_status_UUID = UUID.FromString("61490654-B5B4-458c-A867-9E15BC1471E0");
        public const String CAMEO3_Service_UUID_String = "E2088282-4FDE-42f9-BB22-6EC3C7ED8F91";
        private UUID CAMEO3_Service_UUID = UUID.FromString("E2088282-4FDE-42f9-BB22-6EC3C7ED8F91");
        private UUID CHARACTERISTIC_UPDATE_NOTIFICATION_DESCRIPTOR_UUID = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// Single-shot ten-second guard for a connection attempt, started by TryConnect and stopped
        /// by the first connection-state callback of any kind.
        /// </summary>
        private System.Timers.Timer connectionTimer = new System.Timers.Timer(10000);
        /// <summary>
        /// Replies go to the reader whose query the cutter answers: each caller's flow (the job, a
        /// poller) reads from its own mailbox, and a reply lands in the mailbox of the last sender.
        /// </summary>
        private sealed class Mailbox
        {
            public readonly ConcurrentQueue<string> Queue = new ConcurrentQueue<string>();
            /// <summary>
            /// Counts the strings in Queue; EnqueueReceivedData enqueues before it releases, so a
            /// reader that takes a count finds an item waiting.
            /// </summary>
            public readonly SemaphoreSlim Count = new SemaphoreSlim(0);
        }
        /// <summary>
        /// AsyncLocal values set inside an async method do not flow back out to its caller, which
        /// is why mailboxes are created from the non-async entry points.
        /// </summary>
        private readonly AsyncLocal<Mailbox> callerMailbox = new AsyncLocal<Mailbox>();
        /// <summary>
        /// Target for incoming non-status text; each SendData points it at the sender's mailbox,
        /// and until the first SendData it is a mailbox no flow owns.
        /// </summary>
        private Mailbox replyTo = new Mailbox();
        // Made in the caller's own flow (a method that is not async), so its later ReadAsync finds it.
        private Mailbox Own => callerMailbox.Value ??= new Mailbox();
        /// <summary>
        /// Starts at zero; OnCharacteristicChanged releases it when a status reply parses, and
        /// WaitTillNotBusy waits on it for up to 500 ms per query.
        /// </summary>
        private SemaphoreSlim busyStatusSemaphore = new SemaphoreSlim(0);





        /// <summary>
        /// Negotiated MTU, 20 until OnMtuChanged reports one; MaximumWriteValueLength uses it as
        /// the upper bound.
        /// </summary>
        private int maxMtu = 20;
        /// <summary>
        /// Chunk size for SendData and SendStream. OnMtuChanged can only lower it: an MTU of 23
        /// gives min(32, 20) = 20, while 483 leaves it at 32.
        /// </summary>
        private int transmitMaxPacketSize = 32;
        private string lastError = "IsNone";

        private int waitTime = 10;

        private BluetoothGattCharacteristic CameoWritePipe;

        private BluetoothGattCharacteristic CameoReadPipe;

        private BluetoothGattService CameoService;

        private Queue<byte> transmitBuffer;

        private byte[] lastPacket;
        /// <summary>
        /// Written by ParseCutterStatus from status replies and forced to busy by WaitTillNotBusy
        /// before it polls.
        /// </summary>
        private CutterStateCode cutterStatus = CutterStateCode.unknown;
        private BluetoothState myState;
        /// <summary>
        /// Count of one, so SendData and SendStream never overlap: one send at a time owns
        /// transmitBuffer, lastPacket and replyTo.
        /// </summary>
        private readonly SemaphoreSlim writing = new SemaphoreSlim(1);
        private BluetoothSignalStrength signalStrength;
        private int signalStrengthRaw;
        private Queue<rssiRecord> SessionRssi;
        private BluetoothDevice MyDevice;
        private BluetoothGatt MyGattDevice;
        private Thread writeThread;
        /// <summary>
        /// Source for the single write in flight, replaced by WritePacket per packet and completed
        /// by a write callback, a cancellation or a disconnect.
        /// </summary>
        private TaskCompletionSource<bool> sendingCompletionSource;
        /// <summary>
        /// True only while WaitTillNotBusy has a status query outstanding; while it is set,
        /// incoming text that parses as a status is consumed instead of queued.
        /// </summary>
        private bool statusPending;
        /// <summary>
        /// Status query bytes, filled in by the constructor and written by WaitTillNotBusy.
        /// </summary>
        private byte[] waitFlag = new byte[2];
        private bool stop;
        private bool disposed;
        private bool isConnected;
        public event EventHandler<BluetoothState> StateChanged;

        /// <summary>
        /// Throws ArgumentException for a null device; nothing connects until TryConnect is called.
        /// </summary>
        public BRADETOBluetoothDevice(BluetoothDevice Device)
        {
            if (Device == null)
            {
                throw new ArgumentException("Parameter cannot be null", "Device(Bluetooth)");
            }
            this.MyDevice = Device;
            this.Name = Device.Name;
            SetState(BluetoothState.New);
            this.signalStrength = BluetoothSignalStrength.None;
            transmitBuffer = new Queue<byte>();
            SessionRssi = new Queue<rssiRecord>();

            waitFlag[0] = 0x1B;
            waitFlag[1] = 0x05;

            // Single shot, so a stalled attempt is abandoned once; TryConnect starts it again for
            // each new attempt.
            connectionTimer.AutoReset = false;
            connectionTimer.Elapsed += ConnectionTimer_Elapsed;
        }
        #endregion

        /// <summary>
        /// Bonding has no case of its own, so while bonding this returns "Unknown".
        /// </summary>
        public string GetStateString()
        {
            switch (myState)
            {
                case BluetoothState.New:
                    return "New";

                case BluetoothState.Error:
                    return "Error";

                case BluetoothState.Connecting:
                    return "Connecting";

                case BluetoothState.Disconnecting:
                    return "Disconncting";

                case BluetoothState.Connected:
                    return "Connnected";

                case BluetoothState.ConnectionFailed:
                    return "ConnectionFailed";

                case BluetoothState.Disconnected:
                    return "Disconnected";

                case BluetoothState.UnknownError:
                    return "UnknownError";

                case BluetoothState.DeviceDisconnected:
                    return "DeviceDisconnected";

                case BluetoothState.DeviceDisconnectedOutOfRange:
                    return "DeviceDisconnectedOutOfRange";

                default:
                    return "Unknown";
            }
        }

        #region Connect

        /// <summary>
        /// Updates myState at once but queues the StateChanged event to the main thread, so
        /// handlers run later and GetState may already differ from the state they receive. Calling
        /// it again with the current state raises nothing.
        /// </summary>
        internal void SetState(BluetoothState state)
        {
            if (state != myState)
            {
                myState = state;
                MainThread.BeginInvokeOnMainThread(() => {
                    StateChanged?.Invoke(this, state);
                });
            }
            
        }

        /// <summary>
        /// Returns false while a connection attempt is already running. When already connected, it
        /// re-raises Connected on the caller's thread instead of through SetState.
        /// </summary>
        public bool TryConnect()
        {
            // A second call during an attempt neither restarts the timer nor opens another GATT
            // connection.
            if (myState == BluetoothState.Connecting)
                return false;
            // Reports Connected again to late subscribers, synchronously and without going through
            // the main thread.
            if (MyGattDevice != null && myState == BluetoothState.Connected)
            {
                StateChanged?.Invoke(this, BluetoothState.Connected);
                return true;
            }

            SetState(BluetoothState.Connecting);
            // autoConnect is true and this object is the callback; a null return means Android did
            // not start the attempt.
            MyGattDevice = MyDevice.ConnectGatt(Android.App.Application.Context, true, this, BluetoothTransports.Le);
            if (MyGattDevice == null)
            {
                SetState(BluetoothState.ConnectionFailed);
                return false;
            }
            // If no connection-state callback stops it within ten seconds, ConnectionTimer_Elapsed
            // gives up on the attempt.
            connectionTimer.Start();
            // The reading comes back later through OnReadRemoteRssi.
            MyGattDevice.ReadRemoteRssi();

            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread from System.Timers. It stops chunked sends, drops the link
        /// and reports ConnectionFailed, but leaves the state alone when MyGattDevice is already
        /// null.
        /// </summary>
        private void ConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopSend();
            if (MyGattDevice != null)
            {
                MyGattDevice.Disconnect();
                MyGattDevice = null;
                SetState(BluetoothState.ConnectionFailed);
            }
        }
        #endregion
        public BluetoothState GetState()
        {
            return myState;
        }
        #region signalStrength

        /// <summary>
        /// Starts a fresh RSSI read but returns the value stored by the previous OnReadRemoteRssi,
        /// so the reading lags one call; MyGattDevice must be non-null.
        /// </summary>
        public string GetSignalStrengthRaw()
        {
            MyGattDevice.ReadRemoteRssi();
            return signalStrengthRaw.ToString();
        }

        /// <summary>
        /// Same lag as GetSignalStrengthRaw; None and any unlisted strength map to "IsNone".
        /// </summary>
        public string GetSignalStrengthString()
        {
            MyGattDevice.ReadRemoteRssi();
            switch (signalStrength)
            {
                case BluetoothSignalStrength.Excellent:
                    return "Excellent";

                case BluetoothSignalStrength.Strong:
                    return "Strong";

                case BluetoothSignalStrength.Good:
                    return "Good";

                case BluetoothSignalStrength.Weak:
                    return "Weak";

                case BluetoothSignalStrength.VeryWeak:
                    return "VeryWeak";

                default:
                    return "IsNone";
            }
        }
        #endregion
        public string LastErrorText()
        {
            return "";
        }


        /// <summary>
        /// Requests a new reading and returns the last one stored; MyGattDevice must be non-null.
        /// </summary>
        public BluetoothSignalStrength GetSignalStrength()
        {
            MyGattDevice.ReadRemoteRssi();
            return signalStrength;
        }

        /// <summary>
        /// Own is evaluated here, in the caller's non-async flow, so the mailbox that receives
        /// replies is the one that caller's ReadAsync reads.
        /// </summary>
        public Task<bool> SendData(byte[] Data, bool waitForReady, CancellationToken cancellationToken) => SendData(Data, waitForReady, Own, cancellationToken);

        private async Task<bool> SendData(byte[] Data, bool waitForReady, Mailbox sender, CancellationToken cancellationToken)
        {
            await writing.WaitAsync(cancellationToken);
            try
            {
                // From here on, incoming text goes to this sender's mailbox until another send
                // changes it.
                replyTo = sender;
                stop = false;

                // Unchunked path: a private copy is written as one packet of whatever length, with
                // no status polling.
                if (!waitForReady)
                {
                    lastPacket = new byte[Data.Length];
                    Data.CopyTo(lastPacket, 0);
				
                    return await WritePacket(lastPacket, cancellationToken);
                }
				
                for (int i = 0; i < Data.Length; i++)
                {
                    transmitBuffer.Enqueue(Data[i]);
                }

                // Waits for the device to report it is no longer busy or paused before the first
                // chunk goes out.
                if (waitForReady && !await WaitTillNotBusy(cancellationToken))
                {
                    return false;
                }

                while (transmitBuffer.Count > 0)
                {

                    // Checked before each chunk, so StopSend or a cancellation ends the send
                    // between packets; packets already written stay sent.
                    if (stop || cancellationToken.IsCancellationRequested)
                    {
                        transmitBuffer.Clear();
                        return false;
                    }

                    // For example, 70 queued bytes with a packet size of 32 go out as 32, 32 and
                    // 6.
                    int bufferSize = transmitBuffer.Count < transmitMaxPacketSize ? transmitBuffer.Count : transmitMaxPacketSize;
                    lastPacket = new byte[bufferSize];

                    for (int i = 0; i < bufferSize; i++)
                    {
                        lastPacket[i] = transmitBuffer.Dequeue();
                    }
					
                    // Each packet waits for its write callback before the next one is taken, so at
                    // most one write is in flight.
                    var success = await WritePacket(lastPacket, cancellationToken);
				
                    if (!success)
                        return false;
                }

                // Polls again after the last chunk, so the call returns true only after the device
                // stops reporting busy or paused.
                if (waitForReady && !await WaitTillNotBusy(cancellationToken))
                {
                    return false;
                }

                return true;
            }
            finally
            {
                // A failed write or a cancellation leaves bytes queued; they belong to this call only.
                transmitBuffer.Clear();
                writing.Release();
            }
        }
		
        /// <summary>
        /// Writes the stream in chunks without status polling and without changing replyTo, so
        /// replies go to the mailbox of the last SendData. Progress needs stream.Length, and a
        /// cancellation after a packet throws OperationCanceledException instead of returning
        /// false.
        /// </summary>
        public async Task<bool> SendStream(Stream stream, IProgress<double> progress, CancellationToken cancellation)
        {
            await writing.WaitAsync(cancellation);
            // High priority lasts for the transfer and is set back to Balanced in the finally
            // block.
            MyGattDevice.RequestConnectionPriority(GattConnectionPriority.High);

            try
            {
                int bufferSize = transmitMaxPacketSize;
                var buffer = new byte[bufferSize];
                int bytesRead = 0;
                int totalBytesRead = 0;
                while ((bytesRead = stream.Read(buffer, 0, bufferSize)) > 0)
                {

                    // A short read shrinks the buffer so the packet holds exactly the bytes read,
                    // and later reads keep that smaller size. A 70-byte stream with size 32 is
                    // written as 32, 32, then 6.
                    if (bytesRead < bufferSize)
                    {
                        bufferSize = bytesRead;
                        Array.Resize(ref buffer, bufferSize);
                    }

                    if (!await WritePacket(buffer, cancellation))
                    {
                        return false;
                    }

                    cancellation.ThrowIfCancellationRequested();

                    totalBytesRead += bytesRead;

                    // The fraction of the stream's Length sent so far: after 64 of 70 bytes it
                    // reports about 0.914.
                    progress?.Report((double)totalBytesRead / ((double)stream.Length));
                }
            }
            finally
            {
                writing.Release();
                MyGattDevice.RequestConnectionPriority(GattConnectionPriority.Balanced);
            }

            return true;
        }

        /// <summary>
        /// Sends the status query and waits for a parsed reply, looping while the device reports
        /// busy or paused. It returns true when it leaves the loop, and cancellation surfaces as an
        /// exception from the waits.
        /// </summary>
        private async Task<bool> WaitTillNotBusy(CancellationToken cancellation)
        {
            // Forcing busy first means a lost or late reply keeps the loop polling instead of
            // trusting an older ready state.
            cutterStatus = CutterStateCode.busy;

            while (true)
            {
                try
                {
                    // Opens the window in which OnCharacteristicChanged treats incoming text as a
                    // status reply.
                    statusPending = true;

                    if (await WritePacket(waitFlag, cancellation).ConfigureAwait(false))
                    {
                        // A timeout leaves cutterStatus at busy, so the loop asks again; a failed
                        // query write skips the wait and also loops.
                        await busyStatusSemaphore.WaitAsync(500, cancellation).ConfigureAwait(false);
                    }
                }
                finally
                {
                    statusPending = false;
                }

                // Leaves on ready1, ready2 or cancel, or once the link is gone and MyGattDevice
                // has been cleared.
                if ((cutterStatus != CutterStateCode.busy && cutterStatus != CutterStateCode.paused) || MyGattDevice == null)
                    break;

                // Spaces the queries at least 100 ms apart while the device stays busy.
                await Task.Delay(100, cancellation).ConfigureAwait(false);
            }

            return true;
        }
		
        /// <summary>
        /// One write is in flight at a time. The completion source is replaced for each packet and
        /// completed by OnCharacteristicWrite, or as failed when the link drops. If WriteCharacteristic is refused or there is no
        /// GATT connection, this returns false without waiting. Cancelling cancels the source, so
        /// the await throws, and the failure is still logged.
        /// </summary>
        private async Task<bool> WritePacket(byte[] packet, CancellationToken cancellation)
        {
            // Replaced before the write starts so the callbacks for this packet complete this
            // source.
            sendingCompletionSource = new TaskCompletionSource<bool>();
            using (var cancellationTokenRegistration = cancellation.Register(() =>
            {
                // Reads the field, so it cancels whichever packet's source is current; the
                // registration is removed when the using block ends.
                sendingCompletionSource.TrySetCanceled();
            }))
            {
                // WriteCharacteristic sends the characteristic's stored value, so the value is set
                // first.
                CameoWritePipe.SetValue(packet);
				
                // The ASCII text is only used for the log lines.
                var converted = Encoding.ASCII.GetString(packet, 0, packet.Length);
                Android.Util.Log.Debug("BTSending", converted);

                // Comparing with true makes a missing GATT object count as not written.
                var written = MyGattDevice?.WriteCharacteristic(CameoWritePipe) == true;
                var success = false;
                try
                {

                    if (written)
                    {
                        success = await sendingCompletionSource.Task;
                    }
                }
                finally
                {
                    if (!success)
                    {
                        lastError = "Failed to write last packet";
                        Android.Util.Log.Debug("BTError", lastError + " : " + converted);
                    }
                }
		
                return success;
            }
        }

        /// <summary>
        /// Called from OnServicesDiscovered after CameoService is set. The Upstream characteristic
        /// becomes the read pipe with indications enabled, and Downstream becomes the write pipe.
        /// The state change at the end comes after both pipes are assigned.
        /// </summary>
        private void SetUpPipes()
        {
            // The link as it is now: Disconnect may drop it while discovery answers on the link's thread.
            var MyGattDevice = this.MyGattDevice;
            if (MyGattDevice == null)
                return;
            Android.Util.Log.Debug("BTPipeSetup", "Started");
            bool success = MyGattDevice.ReadRemoteRssi();
            Android.Util.Log.Debug("BTPipeSetup", "ReadRemoteRssi : " + success.ToString());

            var tmpCharacteristic = CameoService.GetCharacteristic(CAMEO3_Upstream_UUID);
            CameoReadPipe = tmpCharacteristic;

            // Enabling it locally routes values to OnCharacteristicChanged; the descriptor write
            // below asks the device to start sending them.
            success = MyGattDevice.SetCharacteristicNotification(CameoReadPipe, true);
            Android.Util.Log.Debug("BTPipeSetup", "SetCharacteristicNotification : " + success.ToString());
            var descriptor = tmpCharacteristic.GetDescriptor(CHARACTERISTIC_UPDATE_NOTIFICATION_DESCRIPTOR_UUID);

            var tmpByte = new byte[2];
            // The indication-enable bytes are copied into a new array before SetValue.
            tmpByte[0] = BluetoothGattDescriptor.EnableIndicationValue[0];
            tmpByte[1] = BluetoothGattDescriptor.EnableIndicationValue[1];

            success = descriptor.SetValue(tmpByte);
            Android.Util.Log.Debug("BTPipeSetup", "CameoUpdateNotification.SetValue : " + success.ToString());
            // Its result arrives in OnDescriptorWrite; setup carries on without waiting for it.
            success = MyGattDevice.WriteDescriptor(descriptor);
            Android.Util.Log.Debug("BTPipeSetup", "WriteDescriptor : " + success.ToString());

            tmpCharacteristic = CameoService.GetCharacteristic(CAMEO3_Downstream_UUID);
            CameoWritePipe = tmpCharacteristic;

            // Reports Connected right away when already bonded or when RegisterBroadcastReceiver
            // returns false. Otherwise it reports Bonding and starts bonding.
            if (MyGattDevice.Device.BondState == Bond.Bonded || !BRADETOBluetoothManager.RegisterBroadcastReceiver())
            {
                SetState(BluetoothState.Connected);
            }
            else
            {
                SetState(BluetoothState.Bonding);
                MyGattDevice.Device.CreateBond();
            }

            Android.Util.Log.Debug("BTPipeSetup", "Finished");
        }

        /// <summary>
        /// Only link changes arrive here; the Connected state itself is set later by SetUpPipes.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            base.OnConnectionStateChange(gatt, status, newState);

            if (newState == ProfileState.Connected)
            {
                // Discovery then starts from OnMtuChanged, or right here if the MTU request is
                // refused, so services are discovered on either path.
                var succ = gatt.RequestMtu(483);
                if (!succ)
                {
                    gatt.DiscoverServices();
                }

                // Marks the link as up, before the MTU exchange and service discovery have
                // finished.
                isConnected = true;
				
                Android.Util.Log.Debug("BTStateChange", newState.ToString());
            }
            else if (newState == ProfileState.Disconnecting)
            {
                SetState(BluetoothState.Disconnecting);
                Android.Util.Log.Debug("BTStateChange", newState.ToString());
            }
            else if (newState == ProfileState.Connecting)
            {
                SetState(BluetoothState.Connecting);
                Android.Util.Log.Debug("BTStateChange", newState.ToString());
            }
            else if (newState == ProfileState.Disconnected)
            {
                SetState(BluetoothState.Disconnected);
                isConnected = false;
                // No write answer comes once the link is gone: the write in flight has failed.
                sendingCompletionSource?.TrySetResult(false);
                Android.Util.Log.Debug("BTStateChange", newState.ToString());
                // A closed GATT object cannot be used again, so the field is cleared, but only if
                // it is still the current one, which keeps a newer connection from TryConnect
                // intact.
                gatt.Close();
                if (gatt == MyGattDevice)
                {
                    MyGattDevice = null;
                }
            }
            // Runs for every new state, Connecting included, so the ten-second guard covers only
            // the wait for the first callback.
            connectionTimer.Stop();
        }

        /// <summary>
        /// Trailing 0x03 characters are trimmed, so "3\x03" becomes "3" and sets paused. Anything
        /// else, such as "5" or "1\r", returns false and leaves cutterStatus unchanged.
        /// </summary>
        private bool ParseCutterStatus(string status)
        {
            status = status.TrimEnd('\x03');

            if (status == "0")
            {
                Android.Util.Log.Debug("BTRead", "Set Ready1");
                cutterStatus = CutterStateCode.ready1;
            }
            else if (status == "1")
            {
                Android.Util.Log.Debug("BTRead", "Set Busy");
                cutterStatus = CutterStateCode.busy;
            }
            else if (status == "2")
            {
                Android.Util.Log.Debug("BTRead", "Set Ready2");
                cutterStatus = CutterStateCode.ready2;
            }
            else if (status == "3")
            {
                Android.Util.Log.Debug("BTRead", "Set Pause");
                cutterStatus = CutterStateCode.paused;
            }
            else if (status == "4")
            {
                Android.Util.Log.Debug("BTRead", "Set cancel");
                cutterStatus = CutterStateCode.cancel;
            }
            else
            {
                return false;
            }

            return true;
        }
		
        /// <summary>
        /// Decoded as UTF-8. A status reply while a query is pending wakes WaitTillNotBusy; all
        /// other text goes to the replyTo mailbox, including status strings that arrive when no
        /// query is pending.
        /// </summary>
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            var bytes = characteristic.GetValue();
            var value = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
			
            if (statusPending && ParseCutterStatus(value))
            {
                busyStatusSemaphore.Release();
            }
            else
            {
                EnqueueReceivedData(value);
            }

            Android.Util.Log.Debug("BTRead", value);
            base.OnCharacteristicChanged(gatt, characteristic);
        }
		
        /// <summary>
        /// If the service is missing, SetUpPipes is not called and myState keeps whatever value it
        /// had, such as Connecting from TryConnect.
        /// </summary>
        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            var service = gatt.GetService(CAMEO3_Service_UUID);

            if (service != null)
            {
                CameoService = service;
                SetUpPipes();
            }
            base.OnServicesDiscovered(gatt, status);
        }

        /// <summary>
        /// Completes the current packet's source; TrySetResult does nothing if a cancellation or a
        /// disconnect already completed it.
        /// </summary>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            Android.Util.Log.Debug("BTSent", status.ToString());
            base.OnCharacteristicWrite(gatt, characteristic, status);
			
            var success = status == GattStatus.Success;
            sendingCompletionSource.TrySetResult(success);
        }

        /// <summary>
        /// Completes the same source as OnCharacteristicWrite, so either callback can finish the
        /// write in flight.
        /// </summary>
        public override void OnReliableWriteCompleted(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            Android.Util.Log.Debug("BTReliableWrite", status.ToString());
            base.OnReliableWriteCompleted(gatt, status);
			
            var success = status == GattStatus.Success;
            sendingCompletionSource.TrySetResult(success);
        }

        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
        }

        /// <summary>
        /// The mtu is stored and the chunk size lowered if needed without checking status, then
        /// discovery starts.
        /// </summary>
        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status)
        {
            maxMtu = mtu;
            transmitMaxPacketSize = Math.Min(transmitMaxPacketSize, mtu - 3);
            var succ = gatt.DiscoverServices();
            base.OnMtuChanged(gatt, mtu, status);
        }



        /// <summary>
        /// Comparisons are strict: -45 gives Excellent, -55 Strong, -75 Good, and exactly -100
        /// VeryWeak.
        /// </summary>
        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status)
        {
            signalStrengthRaw = rssi;
            if (rssi > -50)
            {
                signalStrength = BluetoothSignalStrength.Excellent;
            }
            else if (rssi > -60)
            {
                signalStrength = BluetoothSignalStrength.Strong;
            }
            else if (rssi > -80)
            {
                signalStrength = BluetoothSignalStrength.Good;
            }
            else if (rssi > -100)
            {
                signalStrength = BluetoothSignalStrength.Weak;
            }
            else
            {
                signalStrength = BluetoothSignalStrength.VeryWeak;
            }

            base.OnReadRemoteRssi(gatt, rssi, status);
        }
		
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            var success = status == GattStatus.Success;
            base.OnDescriptorWrite(gatt, descriptor, status);
        }

        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {

            base.OnDescriptorRead(gatt, descriptor, status);
        }

        public override void OnPhyRead(BluetoothGatt gatt, [GeneratedEnum] ScanSettingsPhy txPhy, [GeneratedEnum] ScanSettingsPhy rxPhy, [GeneratedEnum] GattStatus status)
        {

            base.OnPhyRead(gatt, txPhy, rxPhy, status);
        }

        public override void OnPhyUpdate(BluetoothGatt gatt, [GeneratedEnum] ScanSettingsPhy txPhy, [GeneratedEnum] ScanSettingsPhy rxPhy, [GeneratedEnum] GattStatus status)
        {

            base.OnPhyUpdate(gatt, txPhy, rxPhy, status);
        }

        /// <summary>
        /// Calls the base first; the disposed flag makes sure the timer and busyStatusSemaphore are
        /// disposed only once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!this.disposed)
            {
                if (disposing)
                {
                    this.connectionTimer.Dispose();
                    this.busyStatusSemaphore.Dispose();
                }

                this.disposed = true;
            }
        }
		
        /// <summary>
        /// Posts to whichever mailbox replyTo names when the text arrives; enqueuing before the
        /// release keeps ReadAsync from finding the queue empty.
        /// </summary>
        private void EnqueueReceivedData(string value)
        {
            var box = replyTo;
            box.Queue.Enqueue(value);
            box.Count.Release();
        }

        /// <summary>
        /// Takes one count from the caller's own mailbox, then dequeues; a cancellation throws
        /// before any item is taken, so no message is lost.
        /// </summary>
        public async ValueTask<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            var box = Own;
            await box.Count.WaitAsync(cancellationToken);
            box.Queue.TryDequeue(out var item);
            return item;
        }

        /// <summary>
        /// Clears the field at once so later calls see no link; the Disconnected callback then
        /// finds a different object, closes it and reports Disconnected.
        /// </summary>
        public void Disconnect()
        {
            if (MyGattDevice != null)
            {
                MyGattDevice.Disconnect();
                MyGattDevice = null;
            }

            transmitBuffer.Clear();
        }
		
        /// <summary>
        /// Discards the messages already in the caller's mailbox without waiting; Wait(0) takes one
        /// count per item so counts and queue stay paired, and other flows' mailboxes are not
        /// touched.
        /// </summary>
        public void Sync()
        {
            var box = Own;
            while (box.Count.Wait(0))
            {
                box.Queue.TryDequeue(out _);
            }
        }
    }
}
