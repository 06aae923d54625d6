/*
 * Runs one BluetoothDiagnostic through each of its checks and prints each answer. It reads the
 * radio status before and after an enable request, then the configuration text. It then runs a
 * full scan with its device list, a scan cancelled right after it starts, and a repair-mode scan,
 * and finally opens the troubleshooter and the settings page. Every step shares the same instance,
 * so settings such as IsRepair carry forward.
 */
using BluetoothDiag;
using System;
using System.Collections.Generic;
using System.Threading;

namespace BluetoothDiagExample
{
    /// <summary>
    /// Plays the diagnostics host: runs each check of the library once and prints what it returns.
    /// </summary>
    class Program
    {
        static void Main()
        {
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();

            Console.WriteLine("Radio on: " + diagnostic.GetBluetoothRadioStatus());
            Console.WriteLine("EnableBTRadio returned: " + diagnostic.EnableBTRadio());
            // EnableBTRadio can return false and still turn the radio on shortly after, so the
            // status is read again after a pause.
            Thread.Sleep(1000);
            Console.WriteLine("Radio on: " + diagnostic.GetBluetoothRadioStatus());

            Console.WriteLine("Configuration:");
            Console.Write(diagnostic.GetConfiguration());

            Console.WriteLine("== Scan");
            diagnostic.RunTest(0, "");
            // Blocks until the scan that RunTest started reports its outcome.
            Console.WriteLine("Scan passed: " + diagnostic.GetResult());
            foreach (BluetoothDeviceInformation device in diagnostic.GetBluetoothDeviceList())
            {
                Console.WriteLine(device.Name + ": Address " + device.Address + ", IsBLE " + device.IsBLE + ", IsPaired " + device.IsPaired
                    + ", IsConnected " + device.IsConnected + ", SignalStrength " + device.SignalStrength);
            }

            Console.WriteLine("== Cancelled scan");
            diagnostic.RunTest(0, "");
            // Cancelling right after RunTest should make the scan fail and leave the device list
            // null, which the next lines show.
            diagnostic.SetCancelFlag(true);
            Console.WriteLine("Scan passed: " + diagnostic.GetResult());
            Console.WriteLine("Device list is null: " + (diagnostic.GetBluetoothDeviceList() == null));

            Console.WriteLine("== Repair scan");
            // IsRepair stays set on this instance from here on, and a repair scan can end early
            // once a classic device turns up.
            diagnostic.IsRepair = true;
            diagnostic.RunTest(0, "");
            Console.WriteLine("Scan passed: " + diagnostic.GetResult());
            List<BluetoothDeviceInformation> repairDevices = diagnostic.GetBluetoothDeviceList();
            Console.WriteLine("Devices: " + repairDevices.Count);

            // Each tool prints from its own process, so give it a moment before the next.
            diagnostic.LaunchBluetoothTroubleshooter();
            Thread.Sleep(500);
            diagnostic.LaunchBluetoothSettings();
            Thread.Sleep(500);
        }
    }
}
