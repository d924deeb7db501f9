// Stand-in for the settings controls library's AudioDeviceManager, doing the work through NAudio's
// Core Audio API. NAudio reads no jack location: every endpoint is taken as GeoLocation.Not_Defined,
// so a device asked for at Rear_Panel or Front_Panel matches none.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace AudioDeviceManager
{
    public enum EAudioDeviceType
    {
        Speakers,
        Headphones,
        SPDIF,
        Microphone,
        HiFiHeadphones,
        HiFiSpeakers
    }

    public enum GeoLocation
    {
        Not_Defined,
        Rear_Panel,
        Front_Panel
    }

    public class AudioDevice : INotifyPropertyChanged, IDisposable, IMMNotificationClient
    {
        // PKEY_AudioEndpoint_FormFactor values: Speakers 1, Headphones 3, Microphone 4, SPDIF 8.
        private static readonly Dictionary<EAudioDeviceType, int> FormFactors = new Dictionary<EAudioDeviceType, int>
        {
            { EAudioDeviceType.Speakers, 1 },
            { EAudioDeviceType.Headphones, 3 },
            { EAudioDeviceType.Microphone, 4 },
            { EAudioDeviceType.SPDIF, 8 }
        };

        private readonly MMDeviceEnumerator _enumerator = new MMDeviceEnumerator();
        private readonly MMDevice _device;
        private readonly DataFlow _flow;
        private bool _isDefault;
        private bool _isDisabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public AudioDevice(string deviceId, EAudioDeviceType type)
            : this(deviceId, type, GeoLocation.Not_Defined)
        {
        }

        /// <summary>
        /// The first active or disabled endpoint of the type's flow whose adapter's device id
        /// contains deviceId and whose form factor is the type's; throws when none matches.
        /// </summary>
        public AudioDevice(string deviceId, EAudioDeviceType type, GeoLocation location)
        {
            ObnenexType = type;
            _flow = type == EAudioDeviceType.Microphone ? DataFlow.Capture : DataFlow.Render;
            int formFactor = FormFactors[type];
            foreach (MMDevice endpoint in _enumerator.EnumerateAudioEndPoints(_flow, DeviceState.Active | DeviceState.Disabled))
            {
                if (_device == null && location == GeoLocation.Not_Defined && deviceId.Length > 0
                    && AdapterId(endpoint).IndexOf(deviceId, StringComparison.OrdinalIgnoreCase) >= 0
                    && endpoint.Properties.Contains(PropertyKeys.PKEY_AudioEndpoint_FormFactor)
                    && Convert.ToInt32(endpoint.Properties[PropertyKeys.PKEY_AudioEndpoint_FormFactor].Value) == formFactor)
                {
                    _device = endpoint;
                }
                else
                {
                    endpoint.Dispose();
                }
            }
            if (_device == null)
            {
                _enumerator.Dispose();
                throw new InvalidOperationException("No " + type + " endpoint found for " + deviceId);
            }
            Start();
        }

        /// <summary>
        /// The default endpoint of the flow for the console role.
        /// </summary>
        public AudioDevice(DataFlow flow)
        {
            _flow = flow;
            _device = _enumerator.GetDefaultAudioEndpoint(flow, Role.Console);
            Start();
        }

        public string ID
        {
            get { return _device.ID; }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
        }

        public EAudioDeviceType ObnenexType { get; private set; }

        public MMDevice GetMMDevice()
        {
            return _device;
        }

        public void Dispose()
        {
            _enumerator.UnregisterEndpointNotificationCallback(this);
            _device.Dispose();
            _enumerator.Dispose();
        }

        private static string AdapterId(MMDevice endpoint)
        {
            // A disabled endpoint may refuse its topology; it then matches no adapter.
            try
            {
                return endpoint.DeviceTopology.GetConnector(0).ConnectedToDeviceId;
            }
            catch (Exception)
            {
                return "";
            }
        }

        private void Start()
        {
            _isDisabled = _device.State == DeviceState.Disabled;
            if (_enumerator.HasDefaultAudioEndpoint(_flow, Role.Console))
            {
                using (MMDevice defaultDevice = _enumerator.GetDefaultAudioEndpoint(_flow, Role.Console))
                {
                    _isDefault = defaultDevice.ID == _device.ID;
                }
            }
            _enumerator.RegisterEndpointNotificationCallback(this);
        }

        private void Set(ref bool field, bool value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            if (flow == _flow && role == Role.Console)
            {
                Set(ref _isDefault, defaultDeviceId == _device.ID, "IsDefault");
            }
        }

        void IMMNotificationClient.OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            if (deviceId == _device.ID)
            {
                Set(ref _isDisabled, newState == DeviceState.Disabled, "IsDisabled");
            }
        }

        void IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId)
        {
        }

        void IMMNotificationClient.OnDeviceRemoved(string deviceId)
        {
        }

        void IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
