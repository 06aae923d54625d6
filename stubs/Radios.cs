// Stand-in for Windows' Bluetooth stack (Windows.Devices.Radios): the radio of the machine file
// that BLUETOOTH_STANDIN names. Its state lasts as long as the process.
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using BluetoothStandIn;

namespace Windows.Devices.Radios
{
    // The first values are the defaults, so a machine file that leaves out Access is not allowed.
    public enum RadioState
    {
        Unknown,
        On,
        Off
    }

    public enum RadioAccessStatus
    {
        Unspecified,
        Allowed,
        DeniedByUser
    }

    public class Radio
    {
        [JsonInclude]
        public string Name { get; private set; }

        [JsonInclude]
        public RadioState State { get; private set; }

        /// <summary>
        /// What the machine answers when the radio's state is asked to change.
        /// </summary>
        [JsonInclude]
        internal RadioAccessStatus Access { get; private set; }

        public static Task<RadioAccessStatus> RequestAccessAsync()
        {
            return Task.FromResult(Machine.Current.Radio.Access);
        }

        /// <summary>
        /// Changes the state only where access is allowed.
        /// </summary>
        public Task<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            if (Access == RadioAccessStatus.Allowed)
                State = value;
            return Task.FromResult(Access);
        }
    }
}
