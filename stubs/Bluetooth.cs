// Stand-in for Windows' Bluetooth stack (Windows.Devices.Bluetooth): the adapter of the machine
// file that BLUETOOTH_STANDIN names.
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using BluetoothStandIn;
using Windows.Devices.Radios;

namespace Windows.Devices.Bluetooth
{
    public class BluetoothAdapter
    {
        [JsonInclude]
        public bool IsClassicSupported { get; private set; }

        [JsonInclude]
        public bool IsLowEnergySupported { get; private set; }

        /// <summary>
        /// Null when the machine has no adapter.
        /// </summary>
        public static Task<BluetoothAdapter> GetDefaultAsync()
        {
            return Task.FromResult(Machine.Current.Adapter);
        }

        /// <summary>
        /// Null when the machine has no radio.
        /// </summary>
        public Task<Radio> GetRadioAsync()
        {
            return Task.FromResult(Machine.Current.Radio);
        }
    }
}
