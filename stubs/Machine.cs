// Stand-in for Windows' Bluetooth stack and WMI: the machine they stand for, read from the JSON
// file that the environment variable BLUETOOTH_STANDIN names. Unset, the PC has no Bluetooth
// adapter and no WMI entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Windows.Devices.Bluetooth;
using Windows.Devices.Radios;

namespace BluetoothStandIn
{
    internal class Machine
    {
        public BluetoothAdapter Adapter { get; set; }
        public Radio Radio { get; set; }
        public int InquiryMs { get; set; }
        public List<MachineDevice> Devices { get; set; } = new List<MachineDevice>();
        public Dictionary<string, List<Dictionary<string, JsonElement>>> Wmi { get; set; } = new Dictionary<string, List<Dictionary<string, JsonElement>>>();

        private static readonly object loadLock = new object();
        private static string loadedPath;
        private static Machine loaded;

        /// <summary>
        /// The machine of the file named now. It is read once per file name, so state that the
        /// stand-ins change, such as the radio's, lasts for the life of the process.
        /// </summary>
        public static Machine Current
        {
            get
            {
                lock (loadLock)
                {
                    string path = Environment.GetEnvironmentVariable("BLUETOOTH_STANDIN");
                    if (loaded == null || path != loadedPath)
                    {
                        loaded = string.IsNullOrEmpty(path)
                            ? new Machine()
                            : JsonSerializer.Deserialize<Machine>(File.ReadAllText(path), new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
                        loadedPath = path;
                    }
                    return loaded;
                }
            }
        }

        /// <summary>
        /// JSON values as the Windows APIs give them: booleans as bool, numbers as int.
        /// </summary>
        public static object Value(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    return element.GetInt32();
                case JsonValueKind.String:
                    return element.GetString();
                default:
                    return null;
            }
        }
    }

    internal class MachineDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, JsonElement> Properties { get; set; } = new Dictionary<string, JsonElement>();
        /// <summary>
        /// How long a watcher's inquiry takes to find the device after the one before it.
        /// </summary>
        public int FoundMs { get; set; }
    }
}
