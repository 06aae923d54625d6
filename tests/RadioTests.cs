/*
 * Checks radio status and EnableBTRadio on machines built from a radio state and an access answer.
 * Each Use call writes a new file, so the radio starts fresh every time.
 */
using System;
using System.Threading;
using Xunit;
using static BluetoothDiag.Tests.TestMachine;

namespace BluetoothDiag.Tests
{
    public class RadioTests
    {
        static string Machine(string state, string access)
        {
            return $$"""
                { "Adapter": { "IsClassicSupported": true, "IsLowEnergySupported": false },
                  "Radio": { "Name": "Bluetooth", "State": "{{state}}", "Access": "{{access}}" } }
                """;
        }

        [Fact]
        public void RadioStatusIsTrueOnlyForARadioThatIsOn()
        {
            Use(Machine("On", "Allowed"));
            Assert.True(new BluetoothDiagnostic().GetBluetoothRadioStatus());

            Use(Machine("Off", "Allowed"));
            Assert.False(new BluetoothDiagnostic().GetBluetoothRadioStatus());

            // With BLUETOOTH_STANDIN cleared the machine has no adapter or radio, and the status
            // must read false.
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", null);
            Assert.False(new BluetoothDiagnostic().GetBluetoothRadioStatus());
        }

        [Fact]
        public void EnableBTRadioTurnsTheRadioOnOnlyWhereAccessIsAllowed()
        {
            Use(Machine("Off", "Allowed"));
            BluetoothDiagnostic diagnostic = new BluetoothDiagnostic();

            // Even where access is allowed, EnableBTRadio is expected to return false while the
            // radio turns on shortly after, hence the five-second poll.
            Assert.False(diagnostic.EnableBTRadio());
            Assert.True(SpinWait.SpinUntil(diagnostic.GetBluetoothRadioStatus, 5000));

            Use(Machine("Off", "DeniedByUser"));
            // With access denied the radio stays off, and the half-second sleep gives any late
            // change time to show.
            Assert.False(diagnostic.EnableBTRadio());
            Thread.Sleep(500);
            Assert.False(diagnostic.GetBluetoothRadioStatus());
        }
    }
}
