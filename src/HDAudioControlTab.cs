/*
 * Loads the capture notification settings from a COM controller into two check boxes and a popup
 * duration combo when the control loads. After that, each handler writes the user's change
 * straight back through the same controller. The controller is created only in the Loaded handler,
 * so every handler depends on Loaded having run first.
 */
using System.Windows;
using System.Windows.Controls;



// com

// Audio device management
using AudioDeviceManager;

// Audio capture notification control com
using AudioCaptureNotificationControlCOMDllLib;

namespace UIAudioFX
{
    /// <summary>
    /// Interaction logic for HDAudioControlTab.xaml
    /// </summary>
    public partial class HDAudioControlTab : UserControl
    {
        AudioCaptureNotificationControlCOM _controller = null;

        public HDAudioControlTab()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every handler below uses this instance, so it must exist before any of them fires.
            _controller = new AudioCaptureNotificationControlCOM();

            bool isEnabled = true;
            _controller.IsEnabled(out isEnabled);

            bool isPopupEnabled = true;
            _controller.IsPopupEnabled(out isPopupEnabled);

            int popupSustainTime = 3000;
            _controller.GetPopupSustainTime(out popupSustainTime);

            EnableCheckBox.IsChecked = isEnabled;
            PopupCheckBox.IsChecked = isPopupEnabled;
            PopupReleaseTimeCombo.ItemsSource = PopupTimeSetting.DefaultList;
            // A stored duration is selected only on an exact match with a list entry, so 5000
            // selects the second entry.
            foreach (var popupSetting in PopupTimeSetting.DefaultList)
            {
                if (popupSetting.DurationMs == popupSustainTime)
                {
                    PopupReleaseTimeCombo.SelectedItem = popupSetting;
                }
            }

            // Set default if config not found
            if (PopupReleaseTimeCombo.SelectedItem == null)
            {
                // If no entry matched, for example a stored 4000 ms, the first entry of 3000 ms is
                // selected and written back so that the stored value and the combo agree.
                PopupReleaseTimeCombo.SelectedItem = PopupTimeSetting.DefaultList[0];
                _controller.SetPopupSustainTime(PopupTimeSetting.DefaultList[0].DurationMs);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        private void EnableCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _controller.Enable(true);
        }

        private void EnableCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _controller.Enable(false);
        }

        private void PopupCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _controller.EnablePopup(true);
        }

        private void PopupCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _controller.EnablePopup(false);
        }

        private void PopupReleaseTimeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is cast to the item type, which holds when the combo's items are
            // PopupTimeSetting objects and no value path is set.
            var popupTimeItem = (PopupTimeSetting)PopupReleaseTimeCombo.SelectedValue;
            _controller.SetPopupSustainTime(popupTimeItem.DurationMs);
        }

        /// <summary>
        /// This is always true, so DontShowBroadcastApplications is always false.
        /// </summary>
        public bool ShowBroadcastApplications
        {
            get
            {
                return true;
            }
        }

        public bool DontShowBroadcastApplications
        {
            get
            {
                return !ShowBroadcastApplications;
            }
        }
    }
}
