/*
 * Sets up the application at startup. It quits if another copy of the same executable is running,
 * sets the shell app ID, and reads the first command-line argument into one of two static flags.
 * It also caps the default animation frame rate at 20 and loads the UI language resources, which
 * are released again on exit. Unhandled dispatcher exceptions are appended to a per-user log file
 * and marked as handled. LaunchExternalUI starts one of two vendor control panels, picking the
 * path by OS bitness.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;
using LanguageManager;
using Win32Helpers;

namespace UIAudioFX
{
	public partial class App : Application
	{
		private Manager appLanguageManager;

		public static bool ShowAudio;

		public static bool ShowMic;

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// Shutdown only requests exit, so the remaining startup steps below still run.
			this.StopIfSecondOne();
			Shell.SetCurrentProcessExplicitAppUserModelID("Obnenex.ObnenexPELRAVEL");
			// Only Args[0] is checked and the two branches exclude each other, so at most one flag
			// is set. ToLower makes "/SHOW_AUDIO" match too.
			if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/show_audio")
			{
				App.ShowAudio = true;
			}
			else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/show_mic")
			{
				App.ShowMic = true;
			}
			// Overriding the metadata on Timeline changes the default for every animation. A
			// timeline can still set its own DesiredFrameRate.
			Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata
			{
				DefaultValue = 20
			});
			this.appLanguageManager = new Manager();
			this.appLanguageManager.InitializeUILanguage(base.Resources);
		}

		private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// Windows accepts both the backslash here and the forward slash in the file name.
			string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ObnenexPELRAVEL1.2.12";
			if (!Directory.Exists(logFolder))
			{
				Directory.CreateDirectory(logFolder);
			}
			string logFile = logFolder + "/UnhandledException.log";
			// AppendText creates the log file if it is missing. Each entry is a timestamp, the
			// full exception text and a blank line.
			using (StreamWriter streamWriter = File.AppendText(logFile))
			{
				streamWriter.WriteLine(DateTime.Now);
				streamWriter.WriteLine(e.Exception.ToString());
				streamWriter.WriteLine();
			}
			// Marking the exception handled keeps the application running instead of terminating.
			e.Handled = true;
		}

		private void StopIfSecondOne()
		{
			// The current process is included in the list, so a count above one means another copy
			// with the same executable name is running.
			Process[] processesByName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
			if (processesByName.Length > 1)
			{
				base.Shutdown();
			}
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			// The manager stays null if startup ended before it was created.
			if (this.appLanguageManager != null)
			{
				this.appLanguageManager.UninitializeUILanguage();
			}
		}

		public static void LaunchExternalUI(bool LaunchRTKUI, bool LaunchCMUI)
		{
			string uiPath = null;
			// If both flags are set, the second path wins. If neither is set, uiPath stays null,
			// File.Exists returns false and the message appears.
			if (Environment.Is64BitOperatingSystem)
			{
				if (LaunchRTKUI)
				{
					// ProgramW6432 gives the 64-bit Program Files folder even when read from a
					// 32-bit process.
					uiPath = Environment.GetEnvironmentVariable("ProgramW6432") + "\\Realtek\\Audio\\HDA\\RtkNGUI64.exe";
				}
				if (LaunchCMUI)
				{
					uiPath = Environment.GetEnvironmentVariable("ProgramW6432") + "\\Xtreme Audio DAC\\CPL\\Xtreme Audio DAC_x64.exe";
				}
			}
			else
			{
				if (LaunchRTKUI)
				{
					uiPath = Environment.GetEnvironmentVariable("ProgramFiles") + "\\Realtek\\Audio\\HDA\\RtkNGUI.exe";
				}
				if (LaunchCMUI)
				{
					uiPath = Environment.GetEnvironmentVariable("ProgramFiles") + "\\Xtreme Audio DAC\\CPL\\Xtreme Audio DAC.exe";
				}
			}
			if (File.Exists(uiPath))
			{
				Process process = new Process();
				process.StartInfo.FileName = uiPath;
				process.Start();
				return;
			}
			MessageBox.Show("External UI not found: " + uiPath);
		}
	}
}
