using BluetoothDiag;
using System;
using Windows.Devices.Enumeration;

namespace BluetoothDiagHelper
{
    /// <summary>
    /// Radio status and the classic Bluetooth devices in range now, for BluetoothDiagnostic and
    /// BluetoothHelper.
    /// </summary>
    public class BTWrapper
    {
        public bool GetBluetoothRadioStatus()
        {
            return BluetoothHelper.GetBluetoothRadioStatus();
        }

        /// <summary>
        /// One "address,connected" line for each classic device that is present now, paired or
        /// not, so a paired device out of range is left out. Returns "" when none is present.
        /// </summary>
        public string GetBTUnpairedDeviceDetails()
        {
            string[] btProperties =
            {
                "System.Devices.Aep.DeviceAddress",
                "System.Devices.Aep.IsConnected",
                "System.Devices.Aep.IsPresent"
            };
            string btSelector = "(System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\")";
            string deviceDetails = "";

            foreach (DeviceInformation deviceInfo in DeviceInformation.FindAllAsync(btSelector, btProperties, DeviceInformationKind.AssociationEndpoint).GetAwaiter().GetResult())
            {
                if (deviceInfo.Properties["System.Devices.Aep.IsPresent"] is true)
                {
                    deviceDetails += deviceInfo.Properties["System.Devices.Aep.DeviceAddress"]?.ToString() + ",";
                    deviceDetails += deviceInfo.Properties["System.Devices.Aep.IsConnected"]?.ToString() + "\n";
                }
            }
            return deviceDetails;
        }
    }
}
