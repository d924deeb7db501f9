/*
 * Main window that, once its XAML content is built, selects the Audio or Microphone tab from App's
 * startup flags, Audio winning when both are set, and opens About as an owned modal dialog.
 */
using System.Windows;

namespace UIAudioFX
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // With neither flag the first tab, Audio, stays selected.
            if (App.ShowAudio)
            {
                AudioTabItem.IsSelected = true;
            }
            else if (App.ShowMic)
            {
                MicrophoneTabItem.IsSelected = true;
            }
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }
    }
}
