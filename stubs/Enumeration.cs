// Stand-in for Windows' Bluetooth stack (Windows.Devices.Enumeration): finds and watches the
// devices of the machine file that BLUETOOTH_STANDIN names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BluetoothStandIn;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint
    }

    public class DeviceInformation
    {
        public string Id { get; }
        public string Name { get; }
        /// <summary>
        /// Exactly the properties asked for, null where the device has none.
        /// </summary>
        public IReadOnlyDictionary<string, object> Properties { get; }
        internal int FoundMs { get; }

        private DeviceInformation(MachineDevice device, IEnumerable<string> additionalProperties)
        {
            Id = device.Id;
            Name = device.Name;
            FoundMs = device.FoundMs;
            Properties = additionalProperties.ToDictionary(key => key, key => device.Properties.TryGetValue(key, out JsonElement value) ? Machine.Value(value) : null);
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher(Find(aqsFilter, additionalProperties));
        }

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return Task.FromResult(Find(aqsFilter, additionalProperties));
        }

        /// <summary>
        /// The machine's devices whose properties meet every Property:="value" term of the filter.
        /// </summary>
        private static IReadOnlyList<DeviceInformation> Find(string aqsFilter, IEnumerable<string> additionalProperties)
        {
            MatchCollection terms = Regex.Matches(aqsFilter, "([\\w.]+):=\"([^\"]*)\"");
            return Machine.Current.Devices
                .Where(device => terms.All(term => device.Properties.TryGetValue(term.Groups[1].Value, out JsonElement value)
                    && string.Equals(Machine.Value(value)?.ToString(), term.Groups[2].Value, StringComparison.OrdinalIgnoreCase)))
                .Select(device => new DeviceInformation(device, additionalProperties))
                .ToList();
        }
    }

    public class DeviceInformationUpdate
    {
        public string Id { get; }
    }

    public class DeviceWatcher
    {
        private readonly IReadOnlyList<DeviceInformation> devices;
        private readonly ManualResetEventSlim stopped = new ManualResetEventSlim();

        public event Action<DeviceWatcher, DeviceInformation> Added;
#pragma warning disable CS0067 // The machine file's devices never leave, so nothing is removed.
        public event Action<DeviceWatcher, DeviceInformationUpdate> Removed;
#pragma warning restore CS0067
        public event Action<DeviceWatcher, object> EnumerationCompleted;
        public event Action<DeviceWatcher, object> Stopped;

        internal DeviceWatcher(IReadOnlyList<DeviceInformation> devices)
        {
            this.devices = devices;
        }

        /// <summary>
        /// On a background thread of its own, raises Added for each device once its FoundMs has
        /// passed, then waits the machine's InquiryMs and raises EnumerationCompleted, each unless
        /// stopped by then. As on Windows, one watcher raises its events one at a time, while two
        /// watchers raise theirs at once.
        /// </summary>
        public void Start()
        {
            int inquiryMs = Machine.Current.InquiryMs;
            Task.Factory.StartNew(() =>
            {
                foreach (DeviceInformation device in devices)
                    if (!stopped.Wait(device.FoundMs))
                        Added?.Invoke(this, device);
                if (!stopped.Wait(inquiryMs))
                    EnumerationCompleted?.Invoke(this, null);
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Ends the inquiry and raises Stopped. As on Windows, it does not wait for a handler that
        /// is running, and it may be called from inside a handler.
        /// </summary>
        public void Stop()
        {
            if (stopped.IsSet)
                return;
            stopped.Set();
            Stopped?.Invoke(this, null);
        }
    }
}
