// Stand-in for the audio driver package's AudioDeviceManagerLib interop library. Enabling an
// endpoint is the driver's device manager's work, which no served package does: SetDeviceState
// does nothing.
namespace AudioDeviceManagerLib
{
    public interface AudioDeviceManagerCOM
    {
        void SetDeviceState(string endpointId, bool enabled);
    }

    public class AudioDeviceManagerCOMClass : AudioDeviceManagerCOM
    {
        public void SetDeviceState(string endpointId, bool enabled)
        {
        }
    }
}
