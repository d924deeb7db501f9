// Stand-in for the audio driver package's CheckDevicesCOMLib interop library: asks Windows
// Management Instrumentation for the Plug and Play devices that are present.
using System;
using System.Management;

namespace CheckDevicesCOMLib
{
    public interface CheckDevicesCOM
    {
        void IsDevicePresent(string id, out bool present);
    }

    public class CheckDevicesCOMClass : CheckDevicesCOM
    {
        /// <summary>
        /// True when the id of a present Plug and Play device contains id, ignoring case.
        /// </summary>
        public void IsDevicePresent(string id, out bool present)
        {
            present = false;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_PnPEntity"))
            {
                foreach (ManagementBaseObject device in searcher.Get())
                {
                    string deviceId = device["DeviceID"] as string;
                    if (deviceId != null && deviceId.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        present = true;
                        return;
                    }
                }
            }
        }
    }
}
