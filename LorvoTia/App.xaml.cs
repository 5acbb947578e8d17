/*
 * Starts the WPF application as a single instance and sets up the process before any window opens.
 * A named mutex decides the path. The first process shows the splash screen, hooks the three
 * unhandled-exception sources to the logger and moves the working directory to the executable's
 * folder. It then applies command-line culture and reset options and logs its environment. A later
 * process instead brings the running instance's window to the front and shuts itself down.
 * CheckForUpdate is started by MainWindow once its content has rendered.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Globalization;

using LorvoTia.helpers;
using LorvoTia.Core.Helpers;
using Newtonsoft.Json;

namespace LorvoTia
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		#region consts
		/// <summary>
		/// Created as initially owned in the static initializer. The constructor's WaitOne with a
		/// zero timeout decides which process continues.
		/// </summary>
		private static readonly Mutex mutex = new Mutex(true, "{63F7206B-76D5-4709-A5DE-BF935299250D}");
		#endregion

		#region DllImports
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
		#endregion

		#region Construction
		public App()
		{
			// A zero timeout makes this a non-blocking test: true means no other process holds the
			// mutex.
			if (mutex.WaitOne(TimeSpan.Zero, true))
			{
				var splash = new SplashScreen(Assembly.GetExecutingAssembly(), @"resources/splash.png");
				// With autoClose true, the splash closes by itself once the application has
				// loaded.
				splash.Show(true);

				#region Initialize exception handling
				DispatcherUnhandledException += App_DispatcherUnhandledException;
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
				TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
				#endregion

				#region set working dir
				// Runs before any relative path is used, so resources and settings resolve against
				// the executable's folder.
				CheckWorkingDir();
				#endregion

				#region Set culture
				if (!String.IsNullOrEmpty(Globals.CommandLineArgs.Language))
				{
					// An unrecognized culture name makes the CultureInfo constructor throw.
					CultureInfo culture = new CultureInfo(Globals.CommandLineArgs.Language);
					CultureInfo.CurrentUICulture = culture;
					CultureInfo.CurrentCulture = culture;
				}
				#endregion

				// MainWindow shows the welcome dialog again when the stored value does not parse
				// as a date or is more than three days old.
				if (Globals.CommandLineArgs.ResetWelcome)
				{
                    //reset welcome dialog (for testing purposes)
                    AppSettings.SetSetting("welcomeDlgLastTime", "0");
				}

				if (Globals.CommandLineArgs.ResetNews)
				{
					//reset news
                    AppSettings.SetSetting("whatsNewVersion", "");
				}

				Logger.Instance.Info(Globals.MainExePath + " in " + System.IO.Directory.GetCurrentDirectory());
				Logger.Instance.Info("Is64BitProcess: " + System.Environment.Is64BitProcess);
				Logger.Instance.Info("Is64BitOperatingSystem: " + System.Environment.Is64BitOperatingSystem);

				// write version
				var version = Globals.MainExeVersion;
				Logger.Instance.Info("Version: " + version);
				Logger.Instance.Info("Commandline: " + System.Environment.CommandLine);
			}
			else
			{	
				// another instance is already running, so bring it to the front
				ActivateRunningInstance();
				// Shutting down from the constructor skips the Exit subscription below, so a
				// process that never passed WaitOne never reaches ReleaseMutex.
				App.Current.Shutdown();
				return;
			}

			Exit += App_Exit;
		}
		#endregion

		#region ActivateRunningInstance
		void ActivateRunningInstance()
		{
			//check for running instance with same process name
			Process[] instances = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Globals.MainExePath));
			if (instances.Length > 0)
			{
				//set window to foreground
				foreach (Process instance in instances)
				{	
					// The current process also matches by name, so its own Id is skipped.
					if (instance.Id != Process.GetCurrentProcess().Id)
						SetForegroundWindow(instance.MainWindowHandle);
				}
			}
		}
		#endregion
		#region App_Exit

		void App_Exit(object sender, ExitEventArgs e)
		{
			mutex.ReleaseMutex();
		}
		#endregion

		#region CheckForUpdate
		/// <summary>
		/// Either the command-line switch or the stored setting turns the check off. The
		/// confirmation is shown only when the check reports an update, and the download starts
		/// only on OK. MainWindow.UpdateDownloadComplete then runs the installer and shuts down.
		/// </summary>
		internal async Task CheckForUpdate()
		{
			if (Globals.CommandLineArgs.NoCheckForUpdate || !AppSettings.CheckForUpdate)
				return;
			await Updater.Instance.IsUpdateAvailableCheckAsync();
			if (Updater.Instance.IsUpdateAvailable
				&& Core.MessageBox.WorkingThreadShowConfirmation(LorvoTia.Properties.Resources.AutoUpdateText, LorvoTia.Properties.Resources.AutoUpdateTitle) == MessageBoxResult.OK)
			{
				await Updater.Instance.StartDownload();
			}
		}
		#endregion

		#region SetCulture
		void SetCulture(string culture)
		{
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
		}
		#endregion

		#region EventHandler

		#region App_DispatcherUnhandledException
		void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// e.Handled is left false, so logging does not stop the default WPF termination after
			// a UI-thread exception.
			Logger.Instance.Exception(e.Exception, "Crash with Exception (MainThread): ", true, true);
		}
		#endregion
		#region CurrentDomain_UnhandledException
		void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Logger.Instance.Exception((Exception)e.ExceptionObject, "Crash with Exception (WorkerThread): ", true, true);
		}
		#endregion
		#region TaskScheduler_UnobservedTaskException
		void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			Logger.Instance.Exception(e.Exception, "Crash with Exception (TaskScheduler) : ", true, true);
		}
		#endregion
		
		#endregion

		#region static methods

		#region GetSplashScreenFileName
		private static string GetSplashScreenFileName()
		{
			string fileName = "";
			double scalingFactor = AppSettings.ScalingFactor;
			string pattern = "SplashScreen\\" + AppSettings.PatchID + "\\SplashScreen_{0}.png";
			fileName = string.Format(pattern, 100);

			if (scalingFactor >= 2.0)
				fileName = string.Format(pattern, 200);
			return fileName;
		}
		#endregion
		#region CheckWorkingDir
		void CheckWorkingDir()
		{
			string assemblyDir = Path.GetDirectoryName(Globals.MainExePath);
			string currentDir = Directory.GetCurrentDirectory();
			// The comparison ignores case, so a folder that differs only in letter case is left as
			// it is.
			if (assemblyDir.ToLower() != currentDir.ToLower())
			{
				Directory.SetCurrentDirectory(assemblyDir);
			}
		}
		#endregion
		#endregion
	}
}
