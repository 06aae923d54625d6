/*
 * Runs one Bluetooth scan with two WinRT DeviceWatchers, one per protocol selector, and collects
 * named endpoints into BluetoothDevices under a single lock. Each watcher stops itself when its
 * enumeration completes. StopBTDeviceWatcher and StopBleDeviceWatcher count stops in
 * watchComplete, and the stop that brings the count to WatchCount filters the classic entries
 * against the wrapper's device details, prints the list and calls the stored callback. It reports
 * success, or cancel if cancelScan was set. StartBTScan must run before any stop, since it sets
 * the callback and resets the count and the list. Static methods read or switch on the default
 * adapter's radio and block on the async calls.
 */
using BluetoothDiagHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using System.Runtime.Versioning;

namespace BluetoothDiag
{    
    class BluetoothHelper
    {       
        /// <summary>
        /// Passed in by BluetoothDiagnostic and used here only to fetch device details after a
        /// scan.
        /// </summary>
        private readonly BTWrapper btWrapper;
        /// <summary>
        /// The current watchers. Each is set to null when stopped, so late events from a stopped
        /// watcher fail the sender check in every handler.
        /// </summary>
        private DeviceWatcher BTDeviceWatcher;
        private DeviceWatcher BTLEDeviceWatcher;       
        /// <summary>
        /// Set by StartBTScan and called from whichever stop finishes the scan, while the lock is
        /// held.
        /// </summary>
        private TaskCompletedCallBack taskCompletedCallBackBT;

        /// <summary>
        /// Counts watchers stopped in the current scan. Reaching WatchCount triggers the result and
        /// resets it to 0. A stop method adds one only while its watcher field is non-null, so
        /// repeated stops do not count twice.
        /// </summary>
        private int watchComplete;
        /// <summary>
        /// Static, so it is shared by all helper instances. The constructor and
        /// GetBluetoothRadioStatus set it to true. It decides whether the LE watcher runs and
        /// whether the classic stop alone can finish a scan.
        /// </summary>
        private static bool enableBTLE;
        /// <summary>
        /// Set by StopBTScan. It makes the handlers ignore events, makes FindBluetoothDevice return
        /// null, and makes the final stop report TestCancel instead of filling the list.
        /// StartBTScan clears it.
        /// </summary>
        private bool cancelScan;
        /// <summary>
        /// Set when the classic watcher adds a device, and polled by RunTest in repair mode.
        /// StartBTScan does not reset it.
        /// </summary>
        private bool btDeviceDetected;
        [SupportedOSPlatform("windows")]
        private List<BluetoothDeviceInformation> BluetoothDevices = new List<BluetoothDeviceInformation>();
        /// <summary>
        /// Held through Monitor, so the two watchers' callbacks and the stops touch the list and
        /// the count one at a time. A Monitor can be taken again by the thread that holds it, as
        /// the EnumerationCompleted handlers do when they call the stop methods.
        /// </summary>
        private object BluetoothDevicesLock = new object();

        /// <summary>
        /// Field positions in each comma-separated line from GetBTUnpairedDeviceDetails: the
        /// address first, the connection status second.
        /// </summary>
        const int AddressIndex = 0;
        const int ConnectionStatusIndex = 1;

        /* Bluetooth scan status */
        const int TestFailure = 0;
        /// <summary>
        /// Codes passed to the callback. BluetoothDiagnostic compares them against
        /// BluetoothScanStatus, so both must keep the same 0, 1 and 2.
        /// </summary>
        const int TestSuccess = 1;
        const int TestCancel = 2;
        /// <summary>
        /// Watchers per scan.
        /// </summary>
        const int WatchCount = 2;

        /// <summary>
        /// Sets the static enableBTLE to true, so scans start both watchers.
        /// </summary>
        public BluetoothHelper(BTWrapper btW)
        {
            enableBTLE = true;
            btWrapper = btW;
        }

        /// <summary>
        /// Blocks on the async adapter and radio calls. It returns null when there is no default
        /// adapter, the adapter lacks classic support, or it has no radio.
        /// </summary>
        public static string GetBluetoothRadioName()
        {
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.GetDefaultAsync().GetAwaiter().GetResult();
            if (bluetoothAdapter == null || !bluetoothAdapter.IsClassicSupported)
            {
                Console.WriteLine("Bluetooth Device Adapter Not Present");
                return (null);
            }
            Radio bluetoothRadio = bluetoothAdapter.GetRadioAsync().GetAwaiter().GetResult();
            if(bluetoothRadio == null)
            {
                Console.WriteLine("Bluetooth Device radio null?");
                return (null);
            }
            return bluetoothRadio.Name;
        }

        /// <summary>
        /// Runs the same checks as GetBluetoothRadioName and returns false on each failure; it
        /// returns true only when the radio state is On. It also sets enableBTLE when the adapter
        /// supports LE.
        /// </summary>
        public static bool GetBluetoothRadioStatus()
        {          
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.GetDefaultAsync().GetAwaiter().GetResult();
            if (bluetoothAdapter == null || !bluetoothAdapter.IsClassicSupported)
            {
                Console.WriteLine("Bluetooth Device Adapter Not Present");
                return false;
            }
            if (bluetoothAdapter.IsLowEnergySupported)
            {
                enableBTLE = true;
                Console.WriteLine("Bluetooth Device LE  supported");
            }
            Radio bluetoothRadio = bluetoothAdapter.GetRadioAsync().GetAwaiter().GetResult();
            if(bluetoothRadio == null)
            {
                Console.WriteLine("Bluetooth Device radio null?");
                return false;
            }
            return bluetoothRadio.State == RadioState.On;
        }        
        /// <summary>
        /// Asks for radio access only when the radio is not already On. If access is allowed,
        /// SetStateAsync is started on the thread pool and not awaited, so the radio may still be
        /// off when this returns.
        /// </summary>
        public static bool TurnBluetoothRadioOn()
        {
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.GetDefaultAsync().GetAwaiter().GetResult();
            if (bluetoothAdapter == null || !bluetoothAdapter.IsClassicSupported)
            {
                Console.WriteLine("Bluetooth Device Adapter Not Present");
                return false;
            }
            Radio bluetoothRadio = bluetoothAdapter.GetRadioAsync().GetAwaiter().GetResult();
            if (bluetoothRadio == null)
            {
                Console.WriteLine("Bluetooth Device radio null?");
                return false;
            }
            if (bluetoothRadio.State != RadioState.On)
            {
                var access = Radio.RequestAccessAsync().GetAwaiter().GetResult();
                if (RadioAccessStatus.Allowed == access)
                {
                    Console.WriteLine("Bluetooth Device radio Off, Turning ON");
                    //Turn on the BT radio                   
                    _ = Task.Run(async () => await bluetoothRadio.SetStateAsync(RadioState.On));
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the per-scan state before any watcher starts, since watcher events may arrive as
        /// soon as Start runs. The list is cleared in place, so a reference obtained from
        /// GetBTDeviceList sees the new scan's entries.
        /// </summary>
        public void StartBTScan(TaskCompletedCallBack taskCompletedCallBack)
        {
            //Clear previous stale device                                   
            cancelScan= false;
            watchComplete = 0;
            BluetoothDevices.Clear();
            taskCompletedCallBackBT = taskCompletedCallBack;
            
            Console.WriteLine("Bluetooth Device Enumeration in Progress...");
            StartBTDeviceWatcher();
            if (enableBTLE)
                StartBleDeviceWatcher();
        }

        /// <summary>
        /// Returns the live list, not a copy. It keeps changing while the watchers run, and the
        /// final stop may still remove entries from it.
        /// </summary>
        public List<BluetoothDeviceInformation> GetBTDeviceList()
        {
            return BluetoothDevices;
        }

        /// <summary>
        /// Sets cancelScan before stopping, so the stop that completes the count reports TestCancel
        /// instead of filling the list.
        /// </summary>
        public void StopBTScan(bool result = false)
        {
            cancelScan = true; //stop processing device added

            StopBTDeviceWatcher();
            if (enableBTLE)
                 StopBleDeviceWatcher();
        }

        /// <summary>
        /// Stops both watchers without setting cancelScan, so the last stop still filters the list
        /// and reports TestSuccess.
        /// </summary>
        public void EarlyStopBTScan(bool result = false)
        {
            StopBTDeviceWatcher();
            if (enableBTLE)
                StopBleDeviceWatcher();
        }

        public bool DeviceDetected()
        {
            return btDeviceDetected;
        }

        /// <summary>
        /// Searches a copy of the list linearly by Id, so concurrent changes to the list cannot
        /// break the loop. It returns null whenever cancelScan is set.
        /// </summary>
        private BluetoothDeviceInformation FindBluetoothDevice(string id)
        {
            if (!cancelScan)
            {
                foreach (BluetoothDeviceInformation bluetoothDevice in BluetoothDevices.ToList())
                {
                    if (bluetoothDevice.Id == id)
                    {
                        return bluetoothDevice;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a dBm reading to a label. Above -60 up to 10 is Excellent, each 10 dB band below
        /// steps down one label, and -100 or less is No Signal. For example, "-65" is above -70 and
        /// at most -60, so it gives Very Good. A reading above 10, or a null, empty or non-numeric
        /// one, gives Unknown.
        /// </summary>
        private string GetSignalStrengthString(string signalStrengthInDB)
        {
            string signalStrengthString = "Unknown";

            if (!string.IsNullOrEmpty(signalStrengthInDB))
            {
                try
                {
                    int signalStrength = int.Parse(signalStrengthInDB);
                    if (signalStrength > -60 && signalStrength <= 10)
                        signalStrengthString = "Excellent";
                    else if (signalStrength > -70 && signalStrength <= -60)
                        signalStrengthString = "Very Good";
                    else if (signalStrength > -80 && signalStrength <= -70)
                        signalStrengthString = "Good";
                    else if (signalStrength > -90 && signalStrength <= -80)
                        signalStrengthString = "Low";
                    else if (signalStrength > -100 && signalStrength <= -90)
                        signalStrengthString = "Very Low";
                    else if (signalStrength <= -100)
                        signalStrengthString = "No Signal";
                }
                catch (FormatException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return signalStrengthString;
        }

        /// <summary>
        /// Leaves LE entries as they are. A classic entry is kept only if its address appears,
        /// compared case-insensitively, as the first field of a line in the wrapper's details; a
        /// non-empty second field is then copied into IsConnected. For example, details
        /// "a1,true\nb2,false" keep an entry with address A1 and set its IsConnected to "true", but
        /// remove one with address C3. Blank details remove nothing.
        /// </summary>
        private void FillBluetoothDeviceInformation()
        {
            //Get bonded+visible device details
            string bluetoothDeviceInfo = btWrapper.GetBTUnpairedDeviceDetails();
            if (string.IsNullOrWhiteSpace(bluetoothDeviceInfo))
            {
                return;
            }
            //Remove paired but not visible devices
            for (int i = BluetoothDevices.Count - 1; i > -1; i--)
            {
                BluetoothDeviceInformation enumeratedBluetoothDeviceDescription = BluetoothDevices[i];
                if (!enumeratedBluetoothDeviceDescription.IsBLE.Equals("true")) {
                    bool found = false;

                    foreach (string deviceDetail in bluetoothDeviceInfo.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string address = deviceDetail.Split(',')[AddressIndex]?.ToLower();
                        if (!string.IsNullOrWhiteSpace(address))
                        {
                            if (address.Equals(enumeratedBluetoothDeviceDescription.Address.ToLower()))
                            {
                                found = true;
                                string connStatus = deviceDetail.Split(',')[ConnectionStatusIndex];
                                if (!string.IsNullOrEmpty(connStatus))
                                    BluetoothDevices[i].IsConnected = connStatus;
                            }
                        }
                    }
                    if (!found) {
                        BluetoothDevices.RemoveAt(i);
                    }
                }
            }            
        }

        /// <summary>
        /// Prints a copy of the list, one block per device, or a single no-device line when the
        /// list is empty.
        /// </summary>
        private void DisplayBTDevice()
        {
            Console.WriteLine("--------------");
            if (BluetoothDevices.Count > 0)
            {               
                Console.WriteLine("Enumeration Complete! Bluetooth Devices in range:");               

                foreach (BluetoothDeviceInformation bluetoothDevice in BluetoothDevices.ToList())
                {
                    Console.WriteLine("--------------");
                    Console.WriteLine("Name: " + bluetoothDevice.Name);
                    Console.WriteLine("Physical Address: " + bluetoothDevice.Address);
                    Console.WriteLine("Signal Strength: " + bluetoothDevice.SignalStrength);
                    Console.WriteLine("Is Connected: " + bluetoothDevice.IsConnected);
                    Console.WriteLine("Is Paired: " + bluetoothDevice.IsPaired);
                }
            }
            else
            {
                Console.WriteLine("Enumeration Complete. No Bluetooth device found!");
            }
            Console.WriteLine("--------------");
        }

        #region Enumerate Classic Bluetooth Device
        /// <summary>
        /// Creates and starts the classic watcher on AssociationEndpoint objects that match one
        /// protocol id. It requests the extra Aep properties that BTDeviceWatcher_Added reads by
        /// name, and attaches the handlers before Start so that no event is missed.
        /// </summary>
        private void StartBTDeviceWatcher()
        {
            string[] extraBTProperties =
            {
                "System.Devices.Aep.Category",
                "System.Devices.Aep.DeviceAddress",
                "System.Devices.Aep.IsConnected",
                "System.Devices.Aep.IsPaired",
                "System.Devices.Aep.IsPresent",
                "System.Devices.Aep.SignalStrength"              
            };         
            string btSelector = "(System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\")";
           
            BTDeviceWatcher = DeviceInformation.CreateWatcher(btSelector, extraBTProperties, DeviceInformationKind.AssociationEndpoint);
            // Setup Event Handlers           
            BTDeviceWatcher.Added += BTDeviceWatcher_Added;
            BTDeviceWatcher.Removed += BTDeviceWatcher_Removed;
            BTDeviceWatcher.EnumerationCompleted += BTDeviceWatcher_EnumerationCompleted;            
            BTDeviceWatcher.Stopped += BTDeviceWatcher_Stopped;
            
            BTDeviceWatcher.Start();
        }

        /// <summary>
        /// Detaches the handlers, stops the watcher and counts it, all under the lock. When both
        /// watchers have stopped, or LE is disabled, it reports TestCancel if cancelScan is set;
        /// otherwise it filters and prints the list and reports TestSuccess. A second call finds
        /// the field null and does nothing.
        /// </summary>
        private void StopBTDeviceWatcher()
        {
            Monitor.Enter(BluetoothDevicesLock);          
            if (BTDeviceWatcher != null)
            {
                //Unregister the event handlers
                BTDeviceWatcher.Added -= BTDeviceWatcher_Added;
                BTDeviceWatcher.Removed -= BTDeviceWatcher_Removed;
                BTDeviceWatcher.EnumerationCompleted -= BTDeviceWatcher_EnumerationCompleted;              
                BTDeviceWatcher.Stopped -= BTDeviceWatcher_Stopped;
               
                //Stop the BT Device watcher
                BTDeviceWatcher.Stop();
                // Nulling the field makes the sender check in each handler reject events still in
                // flight from this watcher.
                BTDeviceWatcher = null;
                watchComplete++;
                if (WatchCount == watchComplete || (enableBTLE == false))
                {
                    if (cancelScan)
                    {
                        taskCompletedCallBackBT(TestCancel);
                    }
                    else
                    {
                        FillBluetoothDeviceInformation();
                        DisplayBTDevice();
                        taskCompletedCallBackBT(TestSuccess);
                    }
                    watchComplete = 0;
                }
            }
            Monitor.Exit(BluetoothDevicesLock);
        }

        /// <summary>
        /// Adds a classic entry, with IsBLE "false" and signal text from GetSignalStrengthString,
        /// for a named device whose Id is not yet listed by either watcher. Devices with an empty
        /// name are skipped.
        /// </summary>
        private void BTDeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            if (!cancelScan)
            {
                Monitor.Enter(BluetoothDevicesLock);
                if (sender == BTDeviceWatcher)
                {
                    // Make sure device isn't already present in the list
                    if (FindBluetoothDevice(deviceInfo.Id) == null && deviceInfo.Name != string.Empty)
                    {
                        BluetoothDevices.Add(new BluetoothDeviceInformation(
                            "false",
                            deviceInfo.Id,
                            deviceInfo.Name,
                            deviceInfo.Properties["System.Devices.Aep.DeviceAddress"]?.ToString(),
                            deviceInfo.Properties["System.Devices.Aep.IsPaired"]?.ToString(),
                            deviceInfo.Properties["System.Devices.Aep.IsConnected"]?.ToString(),
                            GetSignalStrengthString(deviceInfo.Properties["System.Devices.Aep.SignalStrength"]?.ToString())
                            ));
                        Console.WriteLine("--------------");
                        Console.WriteLine("<Name: " + deviceInfo.Name + ">");
                        Console.WriteLine("<ID: " + deviceInfo.Id + ">");                       
                        // Only classic devices set this flag, so in repair mode an LE device alone
                        // does not end the wait.
                        btDeviceDetected = true;
                    }
                }
                Monitor.Exit(BluetoothDevicesLock);
            }          
        }

        /// <summary>
        /// Drops the listed entry with the same Id. Unknown Ids are ignored.
        /// </summary>
        private void BTDeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            if (!cancelScan)
            {
                Monitor.Enter(BluetoothDevicesLock);
                //Protect agains being called by a different device watcher
                if (sender == BTDeviceWatcher)
                {
                    // Find the corresponding device which was removed and remove it from the lists'
                    BluetoothDeviceInformation bluetoothDevice = FindBluetoothDevice(deviceInfoUpdate.Id);
                    if (bluetoothDevice != null)
                    {
                        BluetoothDevices.Remove(bluetoothDevice);
                    }
                }
                Monitor.Exit(BluetoothDevicesLock);
            }
        }

        /// <summary>
        /// Stops this watcher as soon as its first enumeration pass ends, so a scan covers one pass
        /// rather than continuous watching.
        /// </summary>
        private void BTDeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object e)
        {
            if (!cancelScan)
            {
                Monitor.Enter(BluetoothDevicesLock);
                //Protect against being called by a different device watcher
                if (sender == BTDeviceWatcher)
                {
                    StopBTDeviceWatcher();                    
                }
                Monitor.Exit(BluetoothDevicesLock);
            }
        }

        /// <summary>
        /// The stop methods detach this handler before calling Stop and then null the field, so
        /// stops made through them never reach this log line.
        /// </summary>
        private void BTDeviceWatcher_Stopped(DeviceWatcher sender, object e)
        {
            if (!cancelScan)
            {
                Monitor.Enter(BluetoothDevicesLock);
                //Protect against being called by a different device watcher
                if (sender == BTDeviceWatcher)
                {
                    Console.WriteLine("No longer watching for devices.");
                }
                Monitor.Exit(BluetoothDevicesLock);
            }
        }
        #endregion


        #region Enumerate BLE Bluetooth Device
        /// <summary>
        /// Works like the classic watcher but with a different protocol id and more requested
        /// properties. The LE handlers read only the address, paired, connected and signal keys.
        /// </summary>
        private void StartBleDeviceWatcher()
        {
            // Additional properties we would like about the device.
            string[] extraBTLEProperties =
            {
                "System.Devices.Aep.Category",
                "System.Devices.Aep.ContainerId",
                "System.Devices.Aep.DeviceAddress",
                "System.Devices.Aep.IsConnected",
                "System.Devices.Aep.IsPaired",
                "System.Devices.Aep.IsPresent",
                "System.Devices.Aep.ProtocolId",
                "System.Devices.Aep.SignalStrength",
                "System.Devices.Aep.Bluetooth.LastSeenTime",
                "System.Devices.Aep.Bluetooth.Le.IsConnectable"
            };
            string bTLESelector = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

            BTLEDeviceWatcher = DeviceInformation.CreateWatcher(bTLESelector, extraBTLEProperties, DeviceInformationKind.AssociationEndpoint);
            // Setup Event Handlers
            BTLEDeviceWatcher.Added += BTLE_DeviceWatcher_Added;
            BTLEDeviceWatcher.Removed += BTLE_DeviceWatcher_Removed;
            BTLEDeviceWatcher.EnumerationCompleted += BTLE_DeviceWatcher_EnumerationCompleted;          
            BTLEDeviceWatcher.Stopped += BTLE_DeviceWatcher_Stopped;
            
            BTLEDeviceWatcher.Start();
        }

        /// <summary>
        /// Works like StopBTDeviceWatcher but reports only when both watchers have stopped, since
        /// this watcher runs only when LE is enabled.
        /// </summary>
        private void StopBleDeviceWatcher()
        {
            Monitor.Enter(BluetoothDevicesLock);
            if (BTLEDeviceWatcher != null)
            {
                //Unregister the event handlers
                BTLEDeviceWatcher.Added -= BTLE_DeviceWatcher_Added;
                BTLEDeviceWatcher.Removed -= BTLE_DeviceWatcher_Removed;
                BTLEDeviceWatcher.EnumerationCompleted -= BTLE_DeviceWatcher_EnumerationCompleted;              
                BTLEDeviceWatcher.Stopped -= BTLE_DeviceWatcher_Stopped;               
              
                //Stop the BT Device watcher
                BTLEDeviceWatcher.Stop();
                BTLEDeviceWatcher = null;
                watchComplete++;
                if (WatchCount == watchComplete)
                {
                    if (cancelScan)
                    {
                        taskCompletedCallBackBT(TestCancel);
                    }
                    else
                    {
                        FillBluetoothDeviceInformation();
                        DisplayBTDevice();                       
                        taskCompletedCallBackBT(TestSuccess);
                    }
                    watchComplete = 0;
                }
            }
            Monitor.Exit(BluetoothDevicesLock);
        }

        /// <summary>
        /// Adds LE entries with IsBLE "true" and "_BLE" appended to the name. IsBLE "true" keeps
        /// them out of FillBluetoothDeviceInformation's address filtering. This handler does not
        /// set btDeviceDetected.
        /// </summary>
        private void BTLE_DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            if (!cancelScan)
            {
                Monitor.Enter(BluetoothDevicesLock);
                if (sender == BTLEDeviceWatcher)
                {
                    // Make sure device isn't already present in the list
                    if (FindBluetoothDevice(deviceInfo.Id) == null && deviceInfo.Name != string.Empty)
                    {
                        BluetoothDevices.Add(new BluetoothDeviceInformation(
                            "true",
                            deviceInfo.Id,
                            deviceInfo.Name + "_BLE",
                            deviceInfo.Properties["System.Devices.Aep.DeviceAddress"]?.ToString(),
                            deviceInfo.Properties["System.Devices.Aep.IsPaired"]?.ToString(),
                            deviceInfo.Properties["System.Devices.Aep.IsConnected"]?.ToString(),
                            GetSignalStrengthString(deviceInfo.Properties["System.Devices.Aep.SignalStrength"]?.ToString())
                        ));
                        
                        Console.WriteLine("--------------");
                        Console.WriteLine("<Name: " + deviceInfo.Name + ">");
                        Console.WriteLine("<ID: " + deviceInfo.Id + ">");
                    }
                }
                Monitor.Exit(BluetoothDevicesLock);
            }
        }

        private void BTLE_DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            if (!cancelScan)
            {
                Monitor.Enter(BluetoothDevicesLock);
                //Protect agains being called by a different device watcher
                if (sender == BTLEDeviceWatcher)
                {
                    // Find the corresponding device which was removed and remove it from the lists'
                    BluetoothDeviceInformation bluetoothDevice = FindBluetoothDevice(deviceInfoUpdate.Id);
                    if (bluetoothDevice != null)
                    {
                        BluetoothDevices.Remove(bluetoothDevice);
                    }
                }
                Monitor.Exit(BluetoothDevicesLock);
            }
        }

        /// <summary>
        /// Ends the LE watcher after its first pass, the same way the classic handler does. The
        /// stop is called while the lock is already held.
        /// </summary>
        private void BTLE_DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object e)
        {
            if (!cancelScan)
            {
                Monitor.Enter(BluetoothDevicesLock);

                //Protect against being called by a different device watcher
                if (sender == BTLEDeviceWatcher)
                {                   
                    StopBleDeviceWatcher();                  
                }
                Monitor.Exit(BluetoothDevicesLock);
            }
        }

        /// <summary>
        /// As with the classic watcher, stops made through StopBleDeviceWatcher never reach this
        /// handler.
        /// </summary>
        private void BTLE_DeviceWatcher_Stopped(DeviceWatcher sender, object e)
        {
            if (!cancelScan)
            {
                Monitor.Enter(BluetoothDevicesLock);
                //Protect against being called by a different device watcher
                if (sender == BTLEDeviceWatcher)
                {
                    Console.WriteLine("No longer watching for devices.");
                }
                Monitor.Exit(BluetoothDevicesLock);
            }
        }
        #endregion

    }

    /// <summary>
    /// Holds one scanned device as strings; IsBLE, for example, is "true" or "false". Each setter
    /// stores its value and raises PropertyChanged with the property's name. The constructor
    /// assigns through the setters, but no handler can be attached yet, so it raises nothing.
    /// </summary>
    public class BluetoothDeviceInformation : System.ComponentModel.INotifyPropertyChanged
    {
        private string _isBLE;
        public string IsBLE
        {
            get
            {
                return _isBLE;
            }
            set
            {
                _isBLE = value;
                OnPropertyRaised("IsBLE");
            }
        }

        private string _id;
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                OnPropertyRaised("Id");
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyRaised("Name");
            }
        }

        private string _address;
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                OnPropertyRaised("Address");
            }
        }

        private string _isPaired;
        public string IsPaired
        {
            get
            {
                return _isPaired;
            }
            set
            {
                _isPaired = value;
                OnPropertyRaised("IsPaired");
            }
        }

        private string _isConnected;
        public string IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                _isConnected = value;
                OnPropertyRaised("IsConnected");
            }
        }

        private string _signalStrength;
        public string SignalStrength
        {
            get
            {
                return _signalStrength;
            }
            set
            {
                _signalStrength = value;
                OnPropertyRaised("SignalStrength");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public BluetoothDeviceInformation(string isBLE, string id, string name, string address, string isPaired, string isConnected, string signalStrength)
        {
            IsBLE = isBLE;
            Id = id;
            Name = name;
            Address = address;
            IsPaired = isPaired;
            IsConnected = isConnected;
            SignalStrength = signalStrength;
        }

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        private void OnPropertyRaised(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
            }
        }

    }
}
