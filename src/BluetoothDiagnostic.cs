/*
 * Wraps a Bluetooth scan for a caller that polls. RunTest with the scan test id creates a
 * BluetoothHelper and starts its scan. The helper later reports through UpdateTestResultCallBack,
 * and GetResult blocks until that callback has written TestResults. TestResults and
 * bluetoothHelper are the shared state: an empty TestResults means no result yet, and a null
 * helper means no scan is held or it failed or was cancelled. Call RunTest before GetResult, and
 * read GetBluetoothDeviceList after a pass. Other methods query Bluetooth PnP devices through WMI,
 * check or switch on the radio, and launch the troubleshooter or the Settings page.
 */
using BluetoothDiagHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Runtime.Versioning;
using System.Threading;

namespace BluetoothDiag
{
    [SupportedOSPlatform("windows")]
    public class BluetoothDiagnostic
    {
        BTWrapper btWrapper;
        /// <summary>
        /// Helper for the current scan. It is null before the first scan and after a failure or
        /// cancel, which makes GetBluetoothDeviceList return null and ends the repair wait in
        /// RunTest.
        /// </summary>
        BluetoothHelper bluetoothHelper;
        int pollCount;

        /// <summary>
        /// When set, RunTest waits for a classic device or a timeout and then stops the scan early.
        /// </summary>
        public bool IsRepair;
        /// <summary>
        /// Empty means no result yet. The callback writes Passed, Failed or Cancelled, and
        /// GetResult clears it after reading.
        /// </summary>
        public string TestResults;

        public BluetoothDiagnostic()
        {
            btWrapper = new BTWrapper();
            bluetoothHelper = null;
            TestResults = "";
        }
 
        /// <summary>
        /// Receives the helper's result code, matching BluetoothScanStatus. Codes other than 0, 1
        /// and 2 change nothing, so GetResult keeps waiting.
        /// </summary>
        public void UpdateTestResultCallBack(int result)
        {
            if (result == (int)BluetoothScanStatus.ScanFailure)
            {
                Console.WriteLine("BT Scan Failed");
                TestResults = "Failed";
                bluetoothHelper = null;
            }
            else if ((int)BluetoothScanStatus.ScanCancel == result)
            {
                Console.WriteLine("BT Scan Cancelled");
                TestResults = "Cancelled";
                bluetoothHelper = null;
            }
            else if ((int)BluetoothScanStatus.ScanSuccess == result)
            {
                Console.WriteLine("BT Scan Completed");
                TestResults = "Passed";
            }          
        }
        /// <summary>
        /// Polls every 100 ms with no timeout, so it blocks until a callback arrives. Clearing
        /// TestResults afterwards makes the next call wait for a fresh result.
        /// </summary>
        public bool GetResult()
        {
            while (TestResults == "")
            {
                Thread.Sleep(100);
            }
            bool result = TestResults.Contains("Passed");
            TestResults = "";
            return result;
        }
       
        /// <summary>
        /// Starts a scan only for the scan test id and returns true in every case. The scan's
        /// outcome arrives later through the callback.
        /// </summary>
        public bool RunTest(int testCase, string testData)
        {
            if (testCase == (int)BluetoothTests.ScanDevices)
            {
                // Cleared before the scan starts so that GetResult does not return an earlier
                // outcome.
                TestResults = "";
                bluetoothHelper = new BluetoothHelper(btWrapper);               
                bluetoothHelper.StartBTScan(UpdateTestResultCallBack);
            }
            // In repair mode the scan is cut short once a classic device shows up, or after 450
            // polls of 100 ms, about 45 seconds. The wait ends at once when no scan is held, or
            // when a cancel drops the helper.
            if (IsRepair)
            {
                pollCount = 0;
                while (bluetoothHelper?.DeviceDetected() == false && pollCount < 450)
                {
                    Thread.Sleep(100);
                    pollCount++;
                }
                bluetoothHelper?.EarlyStopBTScan();               
           }
            return true;
        }

        public List<BluetoothDeviceInformation> GetBluetoothDeviceList()
        {
            if (bluetoothHelper != null)         
                return bluetoothHelper.GetBTDeviceList();

            return null;
        }
       
        /// <summary>
        /// Lists Bluetooth-class PnP entities whose Service contains BTHUSB or BthMini, compared
        /// case-sensitively, as one "Name,PNPDeviceID,Bluetooth" line each. It returns an empty
        /// string when none match. An error while reading an entity is logged, and that entity is
        /// skipped.
        /// </summary>
        public string GetConfiguration()
        {           
            string detailsInfo = "";

            using ManagementObjectSearcher Search = new ManagementObjectSearcher("SELECT * FROM  Win32_PnPEntity where PNPClass= 'Bluetooth'");
            using ManagementObjectCollection results = Search.Get();
            foreach (ManagementObject obj in results)
            {
                try
                {
                    string service = obj["Service"]?.ToString().Trim();           

                    if (!string.IsNullOrEmpty(service))
                    {
                        if (service.Contains("BTHUSB") || service.Contains("BthMini"))
                        {
                            detailsInfo += obj["Name"]?.ToString() + ",";
                            detailsInfo += obj["PNPDeviceID"]?.ToString() + ",";
                            detailsInfo += "Bluetooth\n";
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                // Disposed whether or not reading it threw.
                obj.Dispose();
            }
            return detailsInfo;
        }

        /*This method is not implemented in the current version of the diag dll*/
        public void SetProgressUpdateCallback(IntPtr ip)
        {           
        }
        
        /// <summary>
        /// False does nothing. True sets the helper's cancel flag and stops any running watchers,
        /// whose last stop reports Cancelled through the callback, and then drops the helper.
        /// </summary>
        public void SetCancelFlag(bool cancel)
        {
            if (cancel)
            {
                if (bluetoothHelper != null)
                {                 
                    bluetoothHelper.StopBTScan();
                    bluetoothHelper = null;
                }
            }
        }

        /// <summary>
        /// Asks the wrapper rather than BluetoothHelper's static method of the same name.
        /// </summary>
        public bool GetBluetoothRadioStatus()
        {
            return btWrapper.GetBluetoothRadioStatus();
        }

        public bool EnableBTRadio()
        {
            // The radio is switched on in the background, so its state may still be off when this
            // returns.
            return BluetoothHelper.TurnBluetoothRadioOn();
        }
        /// <summary>
        /// Runs msdt through cmd with /c and no window, so cmd exits with msdt. It is not waited
        /// on.
        /// </summary>
        public void LaunchBluetoothTroubleshooter()
        {           
            using Process p = new Process
            {
                StartInfo =
                {
                    FileName = "cmd.exe",
                    Arguments = "/c msdt /id BluetoothDiagnostic",
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            p.Start();
        }

        /// <summary>
        /// UseShellExecute lets the system open the ms-settings URI instead of trying to run it as
        /// a file.
        /// </summary>
        public void LaunchBluetoothSettings()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "ms-settings:bluetooth",
                UseShellExecute = true
            });
        }

        /// <summary>
        /// These values must match the helper's TestFailure, TestSuccess and TestCancel constants.
        /// </summary>
        private enum BluetoothScanStatus
        {
            ScanFailure = 0,
            ScanSuccess = 1,
            ScanCancel = 2,
        };       
        private enum BluetoothTests
        {
            ScanDevices = 0
        };
    }
}
