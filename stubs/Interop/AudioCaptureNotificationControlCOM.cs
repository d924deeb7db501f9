// Stand-in for the audio driver package's AudioCaptureNotificationControlCOMDllLib interop
// library: keeps the capture notification's settings in the current user's registry.
using Microsoft.Win32;

namespace AudioCaptureNotificationControlCOMDllLib
{
    public class AudioCaptureNotificationControlCOM
    {
        private const string KeyPath = @"Software\UIAudioFX\CaptureNotification";

        public void IsEnabled(out bool enabled)
        {
            enabled = Read("Enabled", 1) != 0;
        }

        public void Enable(bool enabled)
        {
            Write("Enabled", enabled ? 1 : 0);
        }

        public void IsPopupEnabled(out bool enabled)
        {
            enabled = Read("PopupEnabled", 1) != 0;
        }

        public void EnablePopup(bool enabled)
        {
            Write("PopupEnabled", enabled ? 1 : 0);
        }

        /// <summary>
        /// 0 ms while unset, so the caller's own fallback applies.
        /// </summary>
        public void GetPopupSustainTime(out int milliseconds)
        {
            milliseconds = Read("PopupSustainTime", 0);
        }

        public void SetPopupSustainTime(int milliseconds)
        {
            Write("PopupSustainTime", milliseconds);
        }

        private static int Read(string name, int unset)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key == null ? unset : (int)key.GetValue(name, unset);
            }
        }

        private static void Write(string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }
    }
}
