/*
 * Runs repeated discovery rounds over every configured IDeviceScanner and merges their callbacks
 * into one de-duplicated stream of devices. Each new device goes to IObserver subscribers, to the
 * DiscoveredDevice event and to the Results snapshot. ScanAsync owns the round loop and the shared
 * callback, and ScanSingleAsync wraps it by listening to the event and cancelling once the first
 * device arrives. The observer list and the result list are both locked, because scanners in the
 * same round invoke the callback concurrently.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Discovery.Scanners;

namespace LorroTro.DeviceSdk.Discovery
{
    /// <summary>
    /// Provides the ability to scan for IoT devices
    /// </summary>
    public class Scanner : IObservable<IScannedDevice>, IObservableUnsubscribe<IScannedDevice>
    {
        #region properties
        private List<IObserver<IScannedDevice>> _observers = new List<IObserver<IScannedDevice>>();

        private ScannerConfiguration _config;

        /// <summary>
        /// Replaced with a new list at the start of every ScanAsync call, so it holds only the
        /// latest scan; it is null until the first scan starts.
        /// </summary>
        private List<IScannedDevice> _lastScanResults;

        public IScannedDevice[] Results
        {
            get
            {
                // Before any scan this returns an empty array; otherwise it returns a copy taken
                // under the lock, so callers can enumerate it while scanners keep adding devices.
                if (_lastScanResults == null)
                    return new IScannedDevice[0];
                lock (_lastScanResults)
                    return _lastScanResults.ToArray();
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Occurs when a device is detected
        /// </summary>
        public event EventHandler<DiscoveredDeviceEventArgs> DiscoveredDevice;
        
        /// <summary>
        /// Raises the DiscoveredDevice event
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected void OnDiscoveredDevice(DiscoveredDeviceEventArgs e)
        {
            DiscoveredDevice?.Invoke(this, e);
        }
        #endregion
        
        /// <summary>
        /// Performs an asynchronous scan for a single device
        /// </summary>
        /// <param name="duration">The scan duration</param>
        /// <returns>A <c>Task</c> tracking the asynchronous operation</returns>
        /// <exception cref="Exception">Thrown if no device could be found</exception>
        public async Task<IScannedDevice> ScanSingleAsync(TimeSpan duration)
        {
            TaskCompletionSource<IScannedDevice> deviceSource = new TaskCompletionSource<IScannedDevice>();

            // TrySetResult keeps only the first device; later discoveries in the same scan leave
            // the result unchanged.
            EventHandler<DiscoveredDeviceEventArgs> completion = (o, e) =>
            {
                deviceSource.TrySetResult(e.Device);
            };

            DiscoveredDevice += completion;

            try
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                var scanTask = ScanAsync(duration, cts.Token);
                // If the scan task ends first, no device reached the event within the duration. A
                // fault from ScanAsync is also reported to the caller as the generic exception
                // thrown next.
                var firstTask = await Task.WhenAny(scanTask, deviceSource.Task);
                if (firstTask == scanTask)
                    throw new Exception("No device could be found");
                // Cancelling makes the callback drop further devices and makes ScanAsync throw
                // after its current round; that scan task is not awaited here.
                cts.Cancel();
                return deviceSource.Task.Result;
            }
            finally
            {
                // Runs on both success and failure, so the handler does not outlive this call.
                DiscoveredDevice -= completion;
            }
        }

        /// <summary>
        /// Performs an asynchronous scan for devices
        /// </summary>
        /// <param name="duration">The scan duration</param>
        /// <param name="cancellationToken">A cancellation token for this operation</param>
        /// <returns>A <c>Task</c> tracking the asynchronous operation</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when the duration is zero
        /// </exception>
        public async Task ScanAsync(TimeSpan duration, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Check the params
            cancellationToken.ThrowIfCancellationRequested();
            if (duration == TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(duration), "The duration must be greater than zero");

            // Each round lasts 2500 ms, so the duration is cut into whole rounds: 10 s gives 4, 6
            // s gives 2, and anything under 2500 ms gives 0, in which case no scanner runs and
            // observers get only OnCompleted.
            int scanTotal = (int)duration.TotalMilliseconds / 2500;

            // Prepare
            _lastScanResults = new List<IScannedDevice>();
            // Next excludes its upper bound, so the serial is 0 to 65534, and the same value is
            // shared by every scanner in every round of this scan.
            ushort serial = (ushort)new Random().Next(0, ushort.MaxValue);
            List<string> uniqueDevices = new List<string>();
            ScannerDeviceCallback callback = (scanner, device) =>
            {
                // After cancellation, replies from scanners still finishing a round are dropped.
                if (cancellationToken.IsCancellationRequested)
                    return;
                // Devices are keyed by type, MAC and IP address but not port, so a device that
                // answers in every round or to several scanners is reported once per scan.
                string key = $"{device.Type}{device.MacAddress}{device.RemoteEndPoint.Address}";
                lock (uniqueDevices)
                {
                    if (uniqueDevices.Contains(key))
                        return;
                    uniqueDevices.Add(key);
                }
                // Each new device is delivered to observers first, then to the event, then to the
                // Results list.
                lock (_observers)
                    foreach (IObserver<IScannedDevice> o in _observers)
                        o.OnNext(device);
                OnDiscoveredDevice(new DiscoveredDeviceEventArgs(device, device.RemoteEndPoint));
                lock (_lastScanResults)
                    _lastScanResults.Add(device);
            };

            // Execute
            try
            {
                ScannerContext ctx = new ScannerContext() { Serial = serial, Configuration = _config };
                for (int i = 0; i < scanTotal; i++)
                {
                    var ts = new List<Task>();
                    foreach (IDeviceScanner ds in _config.Scanners)
                        ts.Add(ds.ScanAsync(ctx, TimeSpan.FromMilliseconds(2500), callback));
                    // Each round waits for all scanners before checking cancellation, so
                    // cancellation takes effect only between rounds.
                    await Task.WhenAll(ts);
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the OperationCanceledException from cancellation, goes to
                // observers as OnError and is rethrown; OnCompleted below runs only when every
                // round finished.
                lock (_observers)
                    foreach (IObserver<IScannedDevice> o in _observers)
                        o.OnError(ex);
                throw;
            }
            lock (_observers)
                foreach (IObserver<IScannedDevice> o in _observers)
                    o.OnCompleted();
        }
        
        /// <summary>
        /// Initialises a new instance of the <see cref="Scanner"/> class.
        /// </summary>
        /// <param name="configuration">The configuration to set</param>
        public Scanner(ScannerConfiguration configuration)
        {
            _config = configuration;
            // The scan needs at least one target address. The Addresses setter rejects null, so
            // Length can be read without a null check. The configuration is kept by reference, so
            // later changes to it apply to later scans.
            if (_config.Addresses.Length == 0)
                throw new InvalidOperationException("The configuration contains no addresses");
        }
        
        public IDisposable Subscribe(IObserver<IScannedDevice> observer)
        {
            lock (_observers)
                _observers.Add(observer);
            return new ObserverUnsubscriber<IScannedDevice>(this, observer);
        }

        /// <summary>
        /// Explicit interface member, reached only through IObservableUnsubscribe; removing an
        /// observer that is not in the list does nothing.
        /// </summary>
        void IObservableUnsubscribe<IScannedDevice>.Unsubscribe(IObserver<IScannedDevice> observer)
        {
            lock (_observers)
                if (_observers.Contains(observer))
                    _observers.Remove(observer);
        }
    }
}
