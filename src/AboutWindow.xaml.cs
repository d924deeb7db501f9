/*
 * Code-behind for the About window. It shows a fixed version string, lets the header drag the
 * window, handles the minimize and close buttons, and opens the target of a clicked hyperlink.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LanguageManager;

namespace UIAudioFX
{
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			this.InitializeComponent();
			this.VersionNumberTextBlock.Text = "1.2.12";
		}

		private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove works only while the left mouse button is held down, which is why it is
			// called from the MouseLeftButtonDown handler.
			this.DragMove();
		}

		private void MinimizeButton_Click(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			// The cast assumes this handler is attached only to Hyperlink elements.
			Hyperlink hyperlink = (Hyperlink)sender;
			Process.Start(hyperlink.NavigateUri.ToString());
		}
	}
}
