/*
 * Hosts a WPF panel that finds supported audio hardware, wraps its playback endpoints in
 * AudioDevice objects and exposes them, plus two overlay-visibility flags, to its own XAML
 * bindings. When the control loads, Initialize probes for hardware through a COM helper, builds up
 * to five device wrappers and makes the control its own DataContext; the control then registers
 * for Core Audio endpoint notifications. Changes to a wrapper's IsDefault or IsDisabled, and
 * changes of the system default device, re-raise PropertyChanged for the bound properties so the
 * overlays re-evaluate. On unload, notifications are unregistered first and all wrappers are
 * disposed.
 */
using AudioDeviceManager;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace UIAudioFX
{
    public partial class AudioTab : UserControl, IMMNotificationClient, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, or does nothing when no binding has
        /// subscribed yet.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Set only at the very end of Initialize, so if Initialize throws, Uninitialize leaves
        /// every field alone.
        /// </summary>
        private bool m_IsInit = false;

        /// <summary>
        /// Records which probe list matched in Initialize; these two flags are handed to
        /// App.LaunchExternalUI by both button handlers.
        /// </summary>
        private bool m_bLaunchRTKUI = false;
        private bool m_bLaunchCMUI = false;

        public AudioDevice RealtekDevice
        {
            get { return _SpkRealtekDevice; }
        }
        public AudioDevice FrontPanelRealtekDevice
        {
            get { return _HpRealtekDevice; }
        }
        public AudioDevice SPDIFRealtekDevice
        {
            get { return _SPDIFRealtekDevice; }
        }
        public AudioDevice CurrentDefaultDevice
        {
            get { return _CurrentDefaultDevice; }
        }
        public AudioDevice USBHeadphonesDevice
        {
            get { return _USBHeadPhonesDevice; }
        }

        private AudioDevice _SpkRealtekDevice = null;
        private AudioDevice _HpRealtekDevice = null;
        private AudioDevice _SPDIFRealtekDevice = null;
        private AudioDevice _USBHeadPhonesDevice = null;
        private AudioDevice _CurrentDefaultDevice = null;

        /// <summary>
        /// Picks the first usable device in the order speakers, front headphones, SPDIF, skipping
        /// null or disabled ones; for example, with speakers disabled and headphones enabled it
        /// returns the headphones. USB headphones are never returned, and null comes back when none
        /// qualify.
        /// </summary>
        public AudioDevice BestAvailableDevice
        {
            get { return (_SpkRealtekDevice != null && _SpkRealtekDevice.IsDisabled == false) ? _SpkRealtekDevice :
                       (_HpRealtekDevice != null && _HpRealtekDevice.IsDisabled == false) ? _HpRealtekDevice :
                       (_SPDIFRealtekDevice != null && _SPDIFRealtekDevice.IsDisabled == false) ? _SPDIFRealtekDevice :
                       null; }
        }

        /// <summary>
        /// True only when none of the tracked devices is the default and at least one is usable;
        /// SPDIF counts only when its ObnenexType is HiFiHeadphones or HiFiSpeakers. For example,
        /// when every field is null, the last clause makes the result false, so the overlay stays
        /// hidden.
        /// </summary>
        public bool IsNotDefaultOverlayVisible
        {
            get
            {
                return !(_SpkRealtekDevice != null && _SpkRealtekDevice.IsDefault) &&
                   !(_HpRealtekDevice != null && _HpRealtekDevice.IsDefault) &&
                   !(_USBHeadPhonesDevice != null && _USBHeadPhonesDevice.IsDefault) &&
                   !(_SPDIFRealtekDevice != null && _SPDIFRealtekDevice.IsDefault && (_SPDIFRealtekDevice.ObnenexType == EAudioDeviceType.HiFiHeadphones || _SPDIFRealtekDevice.ObnenexType == EAudioDeviceType.HiFiSpeakers)) &&
                   !((_SpkRealtekDevice == null || _SpkRealtekDevice.IsDisabled) &&
                     (_HpRealtekDevice == null || _HpRealtekDevice.IsDisabled) &&
                     (_USBHeadPhonesDevice == null || _USBHeadPhonesDevice.IsDisabled) &&
                     (_SPDIFRealtekDevice == null || _SPDIFRealtekDevice.IsDisabled || (_SPDIFRealtekDevice.ObnenexType != EAudioDeviceType.HiFiHeadphones && _SPDIFRealtekDevice.ObnenexType != EAudioDeviceType.HiFiSpeakers)));
            }
        }
        public bool IsActivateOverlayVisible
        {
            get
            {
                // USB headphones are not checked here, so the activate overlay can show while they
                // are enabled; the not-default overlay then stays hidden because its all-disabled
                // clause includes USB. False while no speaker device exists.
                return _SpkRealtekDevice != null && _SpkRealtekDevice.IsDisabled &&
                       (_HpRealtekDevice == null || _HpRealtekDevice.IsDisabled) &&
                       (_SPDIFRealtekDevice == null || _SPDIFRealtekDevice.IsDisabled || (SPDIFRealtekDevice.ObnenexType != EAudioDeviceType.HiFiHeadphones && SPDIFRealtekDevice.ObnenexType != EAudioDeviceType.HiFiSpeakers));
            }
        }
        /// <summary>
        /// Always true, so the constructor always takes its first branch, and the NoDeviceManager
        /// overlays are the ones left in the tree.
        /// </summary>
        public Boolean DisableDeviceManager
        {
            get
            {
                // [SCL-11578] no More CM device - has been handled by the installer
                return true;
            }
        }

        private MMDeviceEnumerator _mmDeviceEnumerator = null;
        
        /// <summary>
        /// Overlays that do not apply are removed from mainGrid before the control ever loads, so
        /// only one pair can be bound and shown. In the first branch, the device column is also
        /// collapsed to zero width.
        /// </summary>
        public AudioTab()
        {
            InitializeComponent();
            if (DisableDeviceManager)
            {
                this.playbackDeviceName.Visibility = Visibility.Hidden;
                this.playbackDeviceGrid.Visibility = Visibility.Hidden;
                this.mainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                this.mainGrid.Children.Remove(this.DefaultOverlay);
                this.mainGrid.Children.Remove(this.ActivateOverlay);
            }
            else
            {
                this.mainGrid.Children.Remove(this.NoDeviceManagerDefaultOverlay);
                this.mainGrid.Children.Remove(this.NoDeviceManagerActivateOverlay);
            }
        }

        /// <summary>
        /// Initialize runs first; if it throws for missing hardware, the enumerator is never
        /// created or registered. The two notifications fire after DataContext is set, so the
        /// bindings read the new device state.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            _mmDeviceEnumerator = new MMDeviceEnumerator();
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);

            this.NotifyPropertyChanged("IsNotDefaultOverlayVisible");
            this.NotifyPropertyChanged("IsActivateOverlayVisible");
        }
        /// <summary>
        /// The endpoint callback is unregistered before the enumerator is disposed and before the
        /// device wrappers are released by Uninitialize.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_mmDeviceEnumerator != null)
            {
                _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(this);
                _mmDeviceEnumerator.Dispose();
                _mmDeviceEnumerator = null;
            }
            Uninitialize();
        }
        /// <summary>
        /// Probes in two stages: if the first hardware ID is present, the first pipe-separated list
        /// is scanned, otherwise the second list is. The first present ID in a list wins, and its
        /// flag is set. If neither stage finds a match, an exception is thrown before any wrapper
        /// is built.
        /// </summary>
        private void Initialize()
        {
            string sRealtekDeviceID = "";
            string sUSBHeadPhonesDeviceID = "";
            bool bDeviceFound = false;
            bool bDeviceExist = false;

            CheckDevicesCOMLib.CheckDevicesCOM CheckDevices = new CheckDevicesCOMLib.CheckDevicesCOMClass();
            CheckDevices.IsDevicePresent("ven_10ec", out bDeviceExist);

            if (bDeviceExist)
            {
                string RTK_DeviceArray = "subsys_1462D976|subsys_1462D977|subsys_1462D978|subsys_1462D990|subsys_1462D980|subsys_1462D966|subsys_1462D883|subsys_1462D968|subsys_1462DA11|subsys_1462DA12|subsys_1462B089|subsys_1462B090|subsys_1462B106";

                if (RTK_DeviceArray.Length > 0)
                {
                    string[] DevicesIDs = RTK_DeviceArray.Split('|');
                    foreach (var deviceID in DevicesIDs)
                    {
                        // bDeviceFound is shared with the second stage, so a match here skips the
                        // second list entirely.
                        CheckDevices.IsDevicePresent(deviceID, out bDeviceFound);
                        if (bDeviceFound)
                        {
                            sRealtekDeviceID = deviceID;
                            m_bLaunchRTKUI = true;
                            break;
                        }
                    }
                }
            }

            // Also reached when the first hardware check was false, because bDeviceFound then
            // still holds its initial false.
            if (bDeviceFound == false)
            {
                string CM_DeviceArray = "vid_1462&pid_d966|vid_1462&pid_114F|vid_1462&pid_115E";
                if (CM_DeviceArray.Length > 0)
                {
                    string[] DevicesIDs = CM_DeviceArray.Split('|');
                    foreach (var deviceID in DevicesIDs)
                    {
                        CheckDevices.IsDevicePresent(deviceID, out bDeviceFound);
                        if (bDeviceFound)
                        {
                            sUSBHeadPhonesDeviceID = deviceID;
                            m_bLaunchCMUI = true;
                            break;
                        }
                    }
                }
            }

            // no device found -> error
            if (bDeviceFound == false)
            {
                throw new System.Exception("Audio Hardware compatible with Nahimic APO not found !");
            }

            // Each wrapper is created in its own try block: a failing constructor leaves only that
            // field null, and the remaining devices are still attempted.
            try
            {
                _SpkRealtekDevice = new AudioDevice(sRealtekDeviceID, EAudioDeviceType.Speakers);
                _SpkRealtekDevice.PropertyChanged += AudioDevice_PropertyChanged;
            }
            catch { }
            NotifyPropertyChanged("RealtekDevice");

            try
            {
                _HpRealtekDevice = new AudioDevice(sRealtekDeviceID, EAudioDeviceType.Headphones);
                _HpRealtekDevice.PropertyChanged += AudioDevice_PropertyChanged;
            }
            catch { }
            NotifyPropertyChanged("FrontPanelRealtekDevice");

            try
            {
                _SPDIFRealtekDevice = new AudioDevice(sRealtekDeviceID, EAudioDeviceType.SPDIF);
                _SPDIFRealtekDevice.PropertyChanged += AudioDevice_PropertyChanged;
            }
            catch { }
            NotifyPropertyChanged("SPDIFRealtekDevice");

            try
            {
                _USBHeadPhonesDevice = new AudioDevice(sUSBHeadPhonesDeviceID, EAudioDeviceType.Headphones);
                _USBHeadPhonesDevice.PropertyChanged += AudioDevice_PropertyChanged;
            }
            catch { }

            try
            {
                // Wraps the current default render endpoint rather than a probed ID;
                // OnDefaultDeviceChanged later replaces it.
                _CurrentDefaultDevice = new AudioDevice(DataFlow.Render);
            }
            catch { }
            NotifyPropertyChanged("CurrentDefaultDevice");

            // ok
            this.DataContext = this;
            m_IsInit = true;
        }

        /// <summary>
        /// Only default and enabled-state changes matter here, and any one of them re-raises every
        /// device and overlay property, because both overlay flags combine the state of several
        /// devices.
        /// </summary>
        private void AudioDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDefault" || e.PropertyName == "IsDisabled")
            {
                this.NotifyPropertyChanged("IsNotDefaultOverlayVisible");
                this.NotifyPropertyChanged("IsActivateOverlayVisible");
                this.NotifyPropertyChanged("RealtekDevice");
                this.NotifyPropertyChanged("FrontPanelRealtekDevice");
                this.NotifyPropertyChanged("SPDIFRealtekDevice");
                this.NotifyPropertyChanged("USBHeadphonesDevice");
            }
        }
        /// <summary>
        /// Disposes each wrapper that exists and nulls its field, then clears m_IsInit so a
        /// repeated call does nothing and a later Initialize can rebuild cleanly.
        /// </summary>
        private void Uninitialize()
        {
            if (m_IsInit)
            {
                if (_SpkRealtekDevice != null)
                {
                    _SpkRealtekDevice.Dispose();
                    _SpkRealtekDevice = null;
                }
                if (_HpRealtekDevice != null)
                {
                    _HpRealtekDevice.Dispose();
                    _HpRealtekDevice = null;
                }
                if (_CurrentDefaultDevice != null)
                {
                    _CurrentDefaultDevice.Dispose();
                    _CurrentDefaultDevice = null;
                }
                if (_SPDIFRealtekDevice != null)
                {
                    _SPDIFRealtekDevice.Dispose();
                    _SPDIFRealtekDevice = null;
                }
                if (_USBHeadPhonesDevice != null)
                {
                    _USBHeadPhonesDevice.Dispose();
                    _USBHeadPhonesDevice = null;
                }
                m_IsInit = false;
            }
        }

        /// <summary>
        /// Opens the Windows Sound control panel through RunDll32 so the user picks the default
        /// device there; the resulting change comes back through OnDefaultDeviceChanged.
        /// </summary>
        private void SetAsDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process soundPanel = new System.Diagnostics.Process();
            soundPanel.StartInfo.FileName = "RunDll32.exe ";
            soundPanel.StartInfo.Arguments = "shell32.dll,Control_RunDLL mmsys.cpl,,0";
            soundPanel.StartInfo.UseShellExecute = true;
            soundPanel.Start();
        }
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Asks the COM device manager to enable the endpoint whose ID the speaker wrapper
            // holds.
            AudioDeviceManagerLib.AudioDeviceManagerCOM deviceManager = new AudioDeviceManagerLib.AudioDeviceManagerCOMClass();
            deviceManager.SetDeviceState(_SpkRealtekDevice.ID, true);
        }

        /// <summary>
        /// Both NoDeviceManager buttons do the same thing: they pass the probe flags so the
        /// external UI matching the detected hardware is launched.
        /// </summary>
        private void NODMDefaultActivateButton_Click(object sender, RoutedEventArgs e)
        {
            App.LaunchExternalUI(m_bLaunchRTKUI, m_bLaunchCMUI);
        }

        private void NODMActivateButton_Click(object sender, RoutedEventArgs e)
        {
            App.LaunchExternalUI(m_bLaunchRTKUI, m_bLaunchCMUI);
        }

        // Events received from IMMNotificationClient
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, String defaultDeviceId)
        {
            // Core Audio may deliver this callback on a non-UI thread, so the work is queued on
            // the application dispatcher at DataBind priority. The flow, role and ID arguments are
            // ignored, and every notification rebuilds the default render device.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate()
            {
                lock (this)
                {
                    // The old wrapper is disposed before the new one is created; if creation
                    // fails, the field stays null and the bindings see no default device.
                    if (_CurrentDefaultDevice != null)
                    {
                        _CurrentDefaultDevice.Dispose();
                        _CurrentDefaultDevice = null;
                    }
                    try
                    {
                        _CurrentDefaultDevice = new AudioDevice(DataFlow.Render);
                    }
                    catch
                    {
                    }
                }
                // Raised after the lock is released, so binding handlers that read properties run
                // without holding it.
                NotifyPropertyChanged("CurrentDefaultDevice");
                this.NotifyPropertyChanged("IsNotDefaultOverlayVisible");
                this.NotifyPropertyChanged("IsActivateOverlayVisible");
            }));
        }
        /// <summary>
        /// The remaining IMMNotificationClient members are empty: adding, removing or changing an
        /// endpoint does not refresh this control, only a default-device change does.
        /// </summary>
        public void OnDeviceAdded(String pwstrDeviceId)
        {
        }
        public void OnDeviceRemoved(String deviceId)
        {
        }
        public void OnDeviceStateChanged(String deviceId, DeviceState newState)
        {
        }
        public void OnPropertyValueChanged(String pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
