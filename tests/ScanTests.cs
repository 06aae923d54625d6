/*
 * Drives scans through RunTest and ResultWithin on machines built with Scanner and Device, then
 * checks the device list. The tests cover which devices are kept and how names and signal
 * strengths come out. They also check that thousands of devices added at once are all kept, that
 * repair mode ends early or waits again, and that cancelling fails the scan and drops the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static BluetoothDiag.Tests.TestMachine;

namespace BluetoothDiag.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ScanListsPresentDevicesAndDropsPairedOnesOutOfRange()
        {
            Use(Scanner(100,
                Device(Classic, "Headset", "00:11:22:33:44:55", paired: true, present: true, signalStrength: "-65"),
                Device(Classic, "Keyboard", "66:77:88:99:AA:BB", paired: false, present: true, signalStrength: "-100"),
                Device(Classic, "", "12:34:56:78:9a:bc", paired: false, present: true),
                Device(Classic, "Old Phone", "cc:dd:ee:ff:00:11", paired: true, present: false),
                Device(LowEnergy, "Band", "f1:e2:d3:c4:b5:a6", paired: false, present: true, signalStrength: "-55"),
                Device(LowEnergy, "Tag", "a1:b2:c3:d4:e5:f6", paired: true, present: false)));
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();

            Assert.True(diagnostic.RunTest(0, ""));
            Assert.True(ResultWithin(diagnostic, 10000));

            Dictionary<string, BluetoothDeviceInformation> devices = diagnostic.GetBluetoothDeviceList().ToDictionary(device => device.Name);
            // The unnamed classic device and the paired classic device that is not present are
            // left out. Low-energy devices are kept whether present or not and get a _BLE suffix.
            Assert.Equal(new[] { "Band_BLE", "Headset", "Keyboard", "Tag_BLE" }, devices.Keys.OrderBy(name => name));
            // Signal strength comes back as a word: -65 as Very Good, -100 as No Signal, -55 as
            // Excellent and a missing value as Unknown.
            Assert.Equal("Very Good", devices["Headset"].SignalStrength);
            Assert.Equal("True", devices["Headset"].IsConnected);
            Assert.Equal("No Signal", devices["Keyboard"].SignalStrength);
            Assert.Equal("Excellent", devices["Band_BLE"].SignalStrength);
            Assert.Equal("Unknown", devices["Tag_BLE"].SignalStrength);
        }

        [Fact]
        public void ScanKeepsTheListWhenNoClassicDeviceIsPresent()
        {
            Use(Scanner(100, Device(Classic, "Old Phone", "cc:dd:ee:ff:00:11", paired: true, present: false)));
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();

            diagnostic.RunTest(0, "");

            Assert.True(ResultWithin(diagnostic, 10000));
            // With no classic device present the list is kept, so the paired classic device out of
            // range is still reported.
            Assert.Equal("Old Phone", Assert.Single(diagnostic.GetBluetoothDeviceList()).Name);
        }

        [Fact]
        public void ScanKeepsEveryDeviceThatBothWatchersAddAtOnce()
        {
            // There are 2000 devices of each protocol, all with FoundMs 0, so both kinds are added
            // back to back at the same time and all 4000 entries must survive.
            Use(Scanner(100, Enumerable.Range(0, 2000).SelectMany(i => new[] {
                Device(Classic, "Classic " + i, "c" + i, paired: false, present: true),
                Device(LowEnergy, "LE " + i, "e" + i, paired: false, present: true) }).ToArray()));
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();

            diagnostic.RunTest(0, "");

            Assert.True(ResultWithin(diagnostic, 20000));
            Assert.Equal(4000, diagnostic.GetBluetoothDeviceList().Count);
        }

        [Fact]
        public void RepairScanStopsOnceAClassicDeviceIsFound()
        {
            Use(Scanner(30000, Device(Classic, "Headset", "00:11:22:33:44:55", paired: true, present: true)));
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();
            diagnostic.IsRepair = true;

            Stopwatch watch = Stopwatch.StartNew();
            diagnostic.RunTest(0, "");

            // RunTest blocks in repair mode, and with a 30-second inquiry, finishing inside 10
            // seconds shows it stopped once the headset was found.
            Assert.True(watch.ElapsedMilliseconds < 10000);
            Assert.True(ResultWithin(diagnostic, 5000));
            Assert.Contains(diagnostic.GetBluetoothDeviceList(), device => device.Name == "Headset");
        }

        [Fact]
        public void RepairScanWaitsAgainAfterAScanThatWaitedItsFullPeriod()
        {
            // No classic device shows up, so this first repair scan waits its full 45 seconds.
            Use(Scanner(100));
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();
            diagnostic.IsRepair = true;
            diagnostic.RunTest(0, "");
            Assert.True(ResultWithin(diagnostic, 5000));

            // This time the headset appears one second in, and this second repair scan is expected
            // to wait for it again and list it.
            Use(Scanner(30000, Device(Classic, "Headset", "00:11:22:33:44:55", paired: true, present: true, foundMs: 1000)));
            diagnostic.RunTest(0, "");

            Assert.True(ResultWithin(diagnostic, 5000));
            Assert.Contains(diagnostic.GetBluetoothDeviceList(), device => device.Name == "Headset");
        }

        [Fact]
        public async Task RepairModeRunsWithNoScanToWaitFor()
        {
            Use(Scanner(30000, Device(LowEnergy, "Band", "f1:e2:d3:c4:b5:a6", paired: false, present: true)));
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();
            diagnostic.IsRepair = true;

            // Test index 1 in repair mode is expected to return true at once, with no scan behind
            // it.
            Assert.True(diagnostic.RunTest(1, ""));

            // RunTest runs on its own task because it blocks in repair mode. Cancelling half a
            // second in must let it return true within five seconds, while GetResult reports
            // failure.
            Task<bool> run = Task.Run(() => diagnostic.RunTest(0, ""));
            Thread.Sleep(500);
            diagnostic.SetCancelFlag(true);
            Assert.True(await run.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.False(ResultWithin(diagnostic, 5000));
        }

        [Fact]
        public void CancelledScanFailsAndDropsTheList()
        {
            Use(Scanner(30000, Device(Classic, "Headset", "00:11:22:33:44:55", paired: true, present: true)));
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();

            diagnostic.RunTest(0, "");
            // Cancelling straight after the 30-second scan starts must fail it and leave the list
            // null.
            diagnostic.SetCancelFlag(true);

            Assert.False(ResultWithin(diagnostic, 5000));
            Assert.Null(diagnostic.GetBluetoothDeviceList());
        }
    }
}
