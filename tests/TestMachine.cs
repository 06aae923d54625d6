/*
 * Builds machine files for the tests and points the library at them. Scanner wraps Device entries
 * in a machine with both adapter kinds supported and the radio on and allowed. Use writes the JSON
 * to a fresh temp file named in BLUETOOTH_STANDIN. ResultWithin puts a time limit on GetResult.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BluetoothDiag;
using Xunit;

// BLUETOOTH_STANDIN and PATH are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BluetoothDiag.Tests
{
    static class TestMachine
    {
        /// <summary>
        /// Classic matches the ProtocolId that BTWrapper's classic-device query filters on.
        /// </summary>
        public const string Classic = "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}";
        public const string LowEnergy = "{bb7bb05e-5972-42b5-94fc-76eaa7084d49}";

        /// <summary>
        /// Points BLUETOOTH_STANDIN at a new file holding this machine, so its radio starts fresh.
        /// </summary>
        public static void Use(string json)
        {
            // Every call needs a new name because the machine is cached per file path, and reusing
            // a path would keep the old radio state.
            string path = Path.Combine(Path.GetTempPath(), "bluetooth-machine-" + Guid.NewGuid() + ".json");
            File.WriteAllText(path, json);
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", path);
        }

        /// <summary>
        /// signalStrength goes in as raw JSON, so its default "null" becomes a JSON null that reads
        /// back as null. IsConnected mirrors paired.
        /// </summary>
        public static string Device(string protocolId, string name, string address, bool paired, bool present, string signalStrength = "null", int foundMs = 0)
        {
            return $$"""
                { "Id": "{{name}}-{{address}}", "Name": "{{name}}", "FoundMs": {{foundMs}}, "Properties": {
                  "System.Devices.Aep.ProtocolId": "{{protocolId}}", "System.Devices.Aep.DeviceAddress": "{{address}}",
                  "System.Devices.Aep.IsPaired": {{paired.ToString().ToLower()}}, "System.Devices.Aep.IsConnected": {{paired.ToString().ToLower()}},
                  "System.Devices.Aep.IsPresent": {{present.ToString().ToLower()}}, "System.Devices.Aep.SignalStrength": {{signalStrength}} } }
                """;
        }

        public static string Scanner(int inquiryMs, params string[] devices)
        {
            return $$"""
                { "Adapter": { "IsClassicSupported": true, "IsLowEnergySupported": true },
                  "Radio": { "Name": "Bluetooth", "State": "On", "Access": "Allowed" },
                  "InquiryMs": {{inquiryMs}}, "Devices": [ {{string.Join(",", devices)}} ] }
                """;
        }

        /// <summary>
        /// GetResult waits forever when no scan reports, so a broken scan fails here instead.
        /// </summary>
        public static bool ResultWithin(BluetoothDiagnostic diagnostic, int milliseconds)
        {
            // GetResult runs on a pool task so the test thread can give up after the timeout,
            // leaving a hung task behind.
            Task<bool> result = Task.Run(diagnostic.GetResult);
            Assert.True(result.Wait(milliseconds), "the scan reported no result");
            return result.Result;
        }
    }
}
