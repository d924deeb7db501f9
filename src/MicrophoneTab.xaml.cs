/*
 * Drives a microphone tab that first detects supported hardware by probing two lists of device IDs
 * through a COM helper, then wraps the rear and front panel microphones and the default capture
 * device as AudioDevice objects. The tab binds to itself, and overlay flags are derived from the
 * default and disabled states of the two microphones. Those flags are raised again whenever a
 * device reports a change or the system default capture device changes. Loaded runs Initialize and
 * then registers for endpoint notifications. Unloaded undoes both in reverse order, and a
 * shared-mode capture stream is kept open on the rear microphone in between.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using System.ComponentModel;

// audio device management
using AudioDeviceManager;

// check devices
using CheckDevicesCOMLib;

// audio device manager
using AudioDeviceManagerLib;

// NAudio
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;

namespace UIAudioFX
{
    /// <summary>
    /// Interaction logic for MicrophoneTab.xaml
    /// </summary>
    public partial class MicrophoneTab : UserControl, IMMNotificationClient, INotifyPropertyChanged
    {
        /// <summary>
        /// This is set only at the end of a successful Initialize, so Uninitialize frees nothing
        /// when detection threw before then.
        /// </summary>
        private bool m_IsInit = false;
        /// <summary>
        /// Set when a match comes from the first ID list in Initialize, and passed on to
        /// App.LaunchExternalUI.
        /// </summary>
        private bool m_bLaunchRTKUI;
        /// <summary>
        /// Set when a match comes from the second ID list instead, so at most one of the two flags
        /// is set.
        /// </summary>
        private bool m_bLaunchCMUI;

        /// <summary>
        /// Rear or main microphone; it is null when all three construction attempts fail.
        /// </summary>
        private AudioDevice _MicRealtekDevice = null;
        private AudioDevice _FpMicRealtekDevice = null;
        private MMDeviceEnumerator _mmDeviceEnumerator = null;
        private AudioDevice _DefaultDevice = null;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raising several names in a row refreshes every binding on the tab that reads a derived
        /// flag.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public AudioDevice RealtekDevice
        {
            get
            {
                return _MicRealtekDevice;
            }
        }
        public AudioDevice FrontPanelRealtekDevice
        {
            get
            {
                return _FpMicRealtekDevice;
            }
        }
        public AudioDevice CurrentDefaultDevice
        {
            get
            {
                return _DefaultDevice;
            }
        }

        /// <summary>
        /// Shown only when no supported microphone is default and at least one is enabled; the
        /// all-disabled case is left to the activate overlay. False while no microphone exists.
        /// </summary>
        public bool IsNotDefaultOverlayVisible
        {
            get
            {
                return _MicRealtekDevice != null &&
                       !_MicRealtekDevice.IsDefault &&
                       !(_FpMicRealtekDevice != null && _FpMicRealtekDevice.IsDefault) &&
                       !(_MicRealtekDevice.IsDisabled &&
                         (_FpMicRealtekDevice == null || _FpMicRealtekDevice.IsDisabled));
            }
        }

        /// <summary>
        /// True only when the rear microphone exists and is disabled and the front one is missing
        /// or also disabled; for example, rear disabled and front enabled gives false.
        /// </summary>
        public bool IsActivateOverlayVisible
        {
            get
            {
                return _MicRealtekDevice != null &&
                       _MicRealtekDevice.IsDisabled &&
                       (_FpMicRealtekDevice == null || _FpMicRealtekDevice.IsDisabled);
            }
        }

        /// <summary>
        /// This always returns true, so the constructor always takes the first branch.
        /// </summary>
        public bool DisableDeviceManager
        {
            get
            {
                return true;
            }
        }

        public MicrophoneTab()
        {
            InitializeComponent();

            // Hides the playback column by giving it zero width and removes the device manager
            // overlays, which leaves only the overlays that launch the external UI.
            if(DisableDeviceManager)
            {
                playbackDeviceName.Visibility = Visibility.Hidden;
                playbackDeviceGrid.Visibility = Visibility.Hidden;
                mainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                mainGrid.Children.Remove(DefaultOverlay);
                mainGrid.Children.Remove(ActivateOverlay);
            }
            else
            {
                // Each branch removes one pair of overlays, so only one pair stays in the visual
                // tree.
                mainGrid.Children.Remove(NoDeviceManagerDefaultOverlay);
                mainGrid.Children.Remove(NoDeviceManagerActivateOverlay);
            }
        }

        /// <summary>
        /// Page loaded
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If no hardware is found, Initialize throws here and the notification enumerator is
            // never created.
            Initialize();
            _mmDeviceEnumerator = new MMDeviceEnumerator();
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);

            // The overlay flags depend on the devices created in Initialize, so bindings have to
            // re-read them now.
            NotifyPropertyChanged("IsNotDefaultOverlayVisible");
            NotifyPropertyChanged("IsActivateOverlayVisible");
        }

        /// <summary>
        /// Page unloaded
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregistering comes before Dispose so that no callback arrives on a released
            // enumerator.
            if (_mmDeviceEnumerator != null)
            {
                _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(this);
                _mmDeviceEnumerator.Dispose();
                _mmDeviceEnumerator = null;
            }
            Uninitialize();
        }

        /// <summary>
        /// Initialize
        /// </summary>
        private void Initialize()
        {
            // The last matching ID is kept in this variable and passed to every AudioDevice
            // constructor below.
            string sDeviceId = "";
            bool bDeviceFound = false;
            // Each candidate ID is checked through this COM object, one call per ID, until one
            // reports present.
            CheckDevicesCOM checkDev = new CheckDevicesCOMLib.CheckDevicesCOMClass();
            // all check devices


		string checkDevices = "subsys_1462D976|subsys_1462D977|subsys_1462D978|subsys_1462D990|subsys_1462D980|subsys_1462D966|subsys_1462D883|subsys_1462D968|subsys_1462DA11|subsys_1462DA12|subsys_1462B089|subsys_1462B090|subsys_1462B106";
		if (checkDevices.Length > 0)
		{
			// The first list is tried in order and the first present ID wins.
			string[] aCheckDevices = checkDevices.Split('|');
            foreach (string checkDevice in aCheckDevices)
            {
                checkDev.IsDevicePresent(checkDevice, out bDeviceFound);
				if (bDeviceFound)
				{
					sDeviceId = checkDevice;
                    m_bLaunchRTKUI = true;
					break;
				}
			}
		}

		if (!bDeviceFound)
		{   
			// This second list is probed only when nothing in the first list was found.
			checkDevices = "vid_1462&pid_d966|vid_1462&pid_114F|vid_1462&pid_115E";
			if (checkDevices.Length > 0)
			{
				string[] aCheckDevices = checkDevices.Split('|');
                foreach (string checkDevice in aCheckDevices)
				{
                    checkDev.IsDevicePresent(checkDevice, out bDeviceFound);
					if (bDeviceFound)
					{
						sDeviceId = checkDevice;
                        m_bLaunchCMUI = true;
						break;
					}
				}
			}
		}

            // The exception leaves the Loaded handler, so nothing is registered or opened
            // afterward.
            if (!bDeviceFound)
            {
                throw new System.Exception("Hardware not found !");
            }



            // create Realtek device
            try
            {
                // Tries to create the device with no location, then with Rear_Panel, then with no
                // location argument at all; if every attempt throws, the field is left null.
                _MicRealtekDevice = new AudioDevice(sDeviceId, EAudioDeviceType.Microphone, GeoLocation.Not_Defined);
            }
            catch
            {
                try
                {
                    // create Realtek device for MIC2
                    _MicRealtekDevice = new AudioDevice(sDeviceId, EAudioDeviceType.Microphone, GeoLocation.Rear_Panel);
                }
                catch
                {
                    try
                    {
                        // create Realtek device for MIC2
                        _MicRealtekDevice = new AudioDevice(sDeviceId, EAudioDeviceType.Microphone);
                    }
                    catch
                    {
                        _MicRealtekDevice = null;
                    }
                }
            }
            if (_MicRealtekDevice != null)
            {
                // Subscribing only when the device exists means a failed construction adds no
                // handler.
                _MicRealtekDevice.PropertyChanged += AudioDevice_PropertyChanged;
            }
            NotifyPropertyChanged("RealtekDevice");

            // create Realtek device
            try
            {
                // When the front panel device cannot be created it stays null, which the overlay
                // flags treat as missing.
                _FpMicRealtekDevice = new AudioDevice(sDeviceId, EAudioDeviceType.Microphone, GeoLocation.Front_Panel);
                _FpMicRealtekDevice.PropertyChanged += AudioDevice_PropertyChanged;
            }
            catch
            {
                _FpMicRealtekDevice = null;
            }
            NotifyPropertyChanged("FrontPanelRealtekDevice");

            // create default device
            try
            {
                // Wraps whatever device is currently the system default for capture, or null if
                // that fails.
                _DefaultDevice = new AudioDevice(DataFlow.Capture);
            }
            catch
            {
                _DefaultDevice = null;
            }

            // new datasource
            this.DataContext = this;

            // open audio stream
            OpenAudioStream();

            // Marks that there are resources to release, which Uninitialize relies on.
            m_IsInit = true;
        }

        /// <summary>
        /// Raised by either microphone; any other property name leaves the overlays as they are.
        /// </summary>
        private void AudioDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only default and enabled state change the overlays.
            if (e.PropertyName == "IsDefault" || e.PropertyName == "IsDisabled")
            {
                NotifyPropertyChanged("IsNotDefaultOverlayVisible");
                NotifyPropertyChanged("IsActivateOverlayVisible");
                NotifyPropertyChanged("RealtekDevice");
                NotifyPropertyChanged("FrontPanelRealtekDevice");
            }
        }

        /// <summary>
        /// Uninitialize
        /// </summary>
        private void Uninitialize()
        {
            // The stream is closed before the rear device is disposed because the audio client was
            // taken from that device.
            if (m_IsInit)
            {
                // close audio stream
                CloseAudioStream();

                if (_MicRealtekDevice != null)
                {
                    _MicRealtekDevice.Dispose();
                    _MicRealtekDevice = null;
                }

                if (_FpMicRealtekDevice != null)
                {
                    _FpMicRealtekDevice.Dispose();
                    _FpMicRealtekDevice = null;
                }

                if (_DefaultDevice != null)
                {
                    _DefaultDevice.Dispose();
                    _DefaultDevice = null;
                }

                m_IsInit = false;
            }
        }

        /// <summary>
        /// These hold the capture client between Open and Close; the flag is set only after Start
        /// succeeds.
        /// </summary>
        AudioClient _audioClient;
        bool _bFluxOpen;

        /// <summary>
        /// Open flux
        /// </summary>
        private void OpenAudioStream()
        {
            // Without a rear microphone no stream is opened.
            if (_MicRealtekDevice != null)
            {
                try
                {
                    // Initialize is given the device's own mix format in shared mode, so no format
                    // conversion is asked for, and the stream is started without being read here.
                    _audioClient = _MicRealtekDevice.GetMMDevice().AudioClient;
                    if(_audioClient != null)
                    { 
                        // NAudio wave format
                        WaveFormat waveFormat = _audioClient.MixFormat;

                        // init audioclient
                        _audioClient.Initialize(AudioClientShareMode.Shared, AudioClientStreamFlags.None, 100, 10, waveFormat, Guid.Empty);

                        // start audioclient
                        _audioClient.Start();
                    
                        // flux open
                        _bFluxOpen = true;
                    } 
                }
                catch
                {
                    // On any failure the partial client is disposed and cleared, and the open flag
                    // stays false.
                    if (_audioClient != null)
                    {
                        _audioClient.Dispose();
                        _audioClient = null;
                    }
                }
            }
        }

        /// <summary>
        /// Close flux
        /// </summary>
        private void CloseAudioStream()
        {
            if (_audioClient != null)
            {
                // A client that was never started is not stopped or disposed here.
                if (_bFluxOpen)
                {
                    _audioClient.Stop();
                    _audioClient.Dispose();
                    _bFluxOpen = false;
                }
            }
        }

        /// <summary>
        /// Open the sound control panel on the recording page
        /// </summary>
        private void SetAsDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs RunDll32 to open the Sound control panel applet at its page index 1 through the
            // shell.
            Process soundPanel = new Process();
            soundPanel.StartInfo.FileName = "RunDll32.exe ";
            soundPanel.StartInfo.Arguments = "shell32.dll,Control_RunDLL mmsys.cpl,,1";
            soundPanel.StartInfo.UseShellExecute = true;
            soundPanel.Start();
        }

        /// <summary>
        /// Activate the device
        /// </summary>
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Enables the rear device through the COM manager and then reopens the stream;
            // _MicRealtekDevice must not be null here.
            AudioDeviceManagerCOM deviceManager = new AudioDeviceManagerCOMClass();
            deviceManager.SetDeviceState(_MicRealtekDevice.ID, true);
            OpenAudioStream();
        }

        private void NODMDefaultActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons on the external UI overlays open the tool chosen by the two flags set
            // during detection.
            App.LaunchExternalUI(m_bLaunchRTKUI, m_bLaunchCMUI);
        }

        private void NODMActivateButton_Click(object sender, RoutedEventArgs e)
        {
            App.LaunchExternalUI(m_bLaunchRTKUI, m_bLaunchCMUI);
        }

        // WASAPI callback 
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // Endpoint callbacks can arrive on a thread other than the UI thread, so the work is
            // posted to the UI dispatcher at DataBind priority before bound properties are
            // touched.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind,
                new Action(() =>
                {
                    // The callback fires for every data flow and role, yet it always rebuilds the
                    // capture default; if that fails the field stays null.
                    lock (this)
                    {
                        if (_DefaultDevice != null)
                        {
                            _DefaultDevice.Dispose();
                            _DefaultDevice = null;
                        }
                        try
                        {
                            _DefaultDevice = new AudioDevice(DataFlow.Capture);
                        }
                        catch
                        {
                        }
                    }
                    // Raised after the lock is released so that bindings re-read a fully replaced
                    // device.
                    NotifyPropertyChanged("CurrentDefaultDevice");
                    NotifyPropertyChanged("IsNotDefaultOverlayVisible");
                    NotifyPropertyChanged("IsActivateOverlayVisible");
                }
                )
            );
        }

        // WASAPI callback 
        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        // WASAPI callback 
        public void OnDeviceRemoved(string deviceId)
        {
        }

        // WASAPI callback 
        public void OnDeviceStateChanged(string deviceId, NAudio.CoreAudioApi.DeviceState newState)
        {
        }

        // WASAPI callback 
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
