/*
 * Checks GetConfiguration against five Win32_PnPEntity entries. Only the two in the Bluetooth
 * class whose Service is BTHUSB or BthMini are expected, each as a "name,PNPDeviceID,PNPClass"
 * line in file order.
 */
using Xunit;
using static BluetoothDiag.Tests.TestMachine;

namespace BluetoothDiag.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ConfigurationListsBluetoothEntitiesOfTheRadioDrivers()
        {
            Use("""
                { "Wmi": { "Win32_PnPEntity": [
                  { "Name": "Radio A", "PNPDeviceID": "USB\\VID_8087", "PNPClass": "Bluetooth", "Service": "BTHUSB" },
                  { "Name": "Enumerator", "PNPDeviceID": "BTH\\MS_BTHBRB", "PNPClass": "Bluetooth", "Service": "BthEnum" },
                  { "Name": "Transport", "PNPDeviceID": "BTHENUM\\0000110E", "PNPClass": "Bluetooth" },
                  { "Name": "Network", "PNPDeviceID": "BTH\\MS_BTHPAN", "PNPClass": "Net", "Service": "BTHUSB" },
                  { "Name": "Radio B", "PNPDeviceID": "SD\\VID_0271", "PNPClass": "Bluetooth", "Service": "BthMini" } ] } }
                """);

            // Enumerator is left out by its service, Transport has no service, and Network is in
            // another class.
            Assert.Equal("Radio A,USB\\VID_8087,Bluetooth\nRadio B,SD\\VID_0271,Bluetooth\n", new BluetoothDiagnostic().GetConfiguration());
        }
    }
}
