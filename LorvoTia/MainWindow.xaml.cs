/*
 * Hosts the main window and connects it to process-wide services through static events. Updater,
 * MessageBox, Firework and UnlockableWindow all call back into this window. When the content first
 * renders, at most one of the welcome and what's-new dialogs is shown, then the update check
 * starts. The Tag value "modal", set during ClickUnlock, makes deactivation dim the window through
 * DarkenGrid, and activation clears it. The ProGrid overlay covers pro tools while the Protector
 * state is Locked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using LorvoTia.helpers;
using SmartProtect;
using ProcessViewer;
using CleanKeeper;
using SmartCheck;
using MediaFilesManager;
using SmartDiskView;

using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Controls;

namespace LorvoTia
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Construction

		public MainWindow()
		{
			Logger.Instance.Debug("MainWindow");

			InitializeComponent();
				
			FontFamily = Core.Fonts.Default;

			Loaded += MainWindow_Loaded;
			// These are static events, so each handler runs on the thread that raises it. That is
			// why the message-box and firework handlers marshal through the Dispatcher.
			Updater.Instance.DownloadComplete += UpdateDownloadComplete;
			Core.MessageBox.ShowMessageBox += MessageBox_ShowMessageBox;
			Core.Firework.DispatchFire += ShowFirework;
			UnlockableWindow.CheckIfUnlockedMainWindow += CheckIfUnlocked;
			UnlockableWindow.ClickUnlockMainWindow += ClickUnlock;

			Closing += MainWindow_Closing;

			ContentRendered += MainWindow_ContentRendered;
			Deactivated += MainWindow_Deactivated;
			Activated += MainWindow_Activated;
			PreviewKeyDown += MainWindow_PreviewKeyDown;

			// Zero or less keeps the size from XAML. ForceRes pins min and max to the same value,
			// so the user cannot resize that dimension.
			if (Globals.CommandLineArgs.ResX > 0)
			{
				Width = Globals.CommandLineArgs.ResX;
				if (Globals.CommandLineArgs.ForceRes)
				{
					MaxWidth = Width;
					MinWidth = Width;
				}
			}
			if (Globals.CommandLineArgs.ResY > 0)
			{
				Height = Globals.CommandLineArgs.ResY;
				if (Globals.CommandLineArgs.ForceRes)
				{
					MaxHeight = Height;
					MinHeight = Height;
				}
			}
		}
		#endregion
		#region Events
		private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = false;
		}

		private void MainWindow_ContentRendered(object sender, EventArgs e)
		{
			Logger.Instance.Debug("MainWindow_ContentRendered");

			//give Focus to app so keystrokes are possible
			Keyboard.Focus(this);
			// Each branch tries its preferred dialog first and falls back to the other only when
			// that one returned false, so one render shows at most one dialog.
			if (Controls.WelcomeCtrl.IsFirstStart())
			{
				if (!ShowWelcomeDlg())
				{
					ShowWhatsNewDlg();
				}
			}
			else
			{
				if (!ShowWhatsNewDlg())
				{
					ShowWelcomeDlg();
				}
			}

			//give Focus to app so keystrokes are possible
			Keyboard.Focus(this);

			// The task is discarded. A fault in it only reaches App's UnobservedTaskException
			// handler when the task is collected.
			_ = ((App)Application.Current).CheckForUpdate();
		}

		private void MainWindow_Activated(object sender, EventArgs e)
		{
			Darken(false);

			//give Focus to app so keystrokes are possible
			Keyboard.Focus(this);
		}

		private void MainWindow_Deactivated(object sender, EventArgs e)
		{
			// Tag is "modal" only inside ClickUnlock, so windows opened by Protector.Unlock dim
			// the main window.
			if ((string)Tag == "modal")
				Darken(true);
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				UATracker.Instance?.Close();
			}
			catch (Exception ex)
			{
				// The error is logged and swallowed so that closing goes on.
				Logger.Instance.Exception(ex, "Error UA Tracker Close");
			}
		}
	

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Logger.Instance.Debug("MainWindow_Loaded");
			Firework.SetOnStop(FireworkStopped);
			BtnPro.ImgSrc = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "BtnPro.png")));
			// Applies the current lock state before the user sees the pro button and overlay.
			CheckIfUnlocked();
			Headline.SmartToolsMenu.ShowSmartTool += SmartToolsMenu_ShowSmartTool;
		}

		#endregion
		#region funcs
		bool ShowWelcomeDlg()
		{
			Logger.Instance.Debug("ShowWelcomeDlg");

			try
			{
				// Only locked installs get the welcome dialog.
				if (Protector.Instance.State == Protector.eProtectState.Locked)
				{
                    string welcomeDlgLastTime = AppSettings.GetSetting("welcomeDlgLastTime", "0");
					DateTime time;
					// The dialog is shown when the stored value is not a date or the whole days
					// since it exceed three. For example, 4 days 2 hours gives Days = 4 and shows
					// it, while 3 days 23 hours gives Days = 3 and does not.
					if (!DateTime.TryParse(welcomeDlgLastTime, out time) || ((DateTime.Now - time).Days > 3))
					{
						// The timestamp is written before the modal call, so an exception while
						// showing still counts as shown.
						AppSettings.SetSetting("welcomeDlgLastTime", DateTime.Now.ToString());

						Logger.Instance.Info("ShowWelcomeDlg");
						Darken();
						// ShowModal blocks until the dialog closes, so the darkening is removed
						// only afterwards.
						Dialogs.ShowModal(new Controls.WelcomeCtrl(), Application.Current.MainWindow.Title, 1160, 810);
						Darken(false);

						Activate();

						Logger.Instance.Debug("ShowWelcomeDlg done");
						return true;
					}
				}
			}
			catch(Exception ex)
			{
				Logger.Instance.Exception(ex, "ShowWelcomeDlg");
			}
			Logger.Instance.Debug("ShowWelcomeDlg done");

			// False tells ContentRendered to try the what's-new dialog instead.
			return false;
		}

		bool ShowWhatsNewDlg()
		{
			Logger.Instance.Debug("ShowWhatsNewDlg");
			try
			{
				var c = Controls.WhatsNewCtrl.TryCreate();
				// Null means there is nothing to show. The caller can then fall back to the
				// welcome dialog.
				if (c == null)
				{
					return false;
				}

				Logger.Instance.Info("ShowWhatsNewDlg");
				Darken();
				Dialogs.ShowModal(c, Application.Current.MainWindow.Title, 0.8, 0.8, true);
				Darken(false);
				Activate();

				Logger.Instance.Debug("ShowWhatsNewDlg done");
				return true;
			}
			catch (Exception ex)
			{
				Logger.Instance.Exception(ex, "ShowWhatsNewDlg");
			}
			Logger.Instance.Debug("ShowWhatsNewDlg done");

			return false;
		}


		void UpdateDownloadComplete(object sender, AsyncCompletedEventArgs e)
		{
			// A failed or cancelled download leaves the application running unchanged.
			if (e.Error != null || e.Cancelled)
				return;
			Updater.Instance.ExecuteUpdate();
			Application.Current.Shutdown();
		}

		void SmartToolsMenu_ShowSmartTool(object sender, Controls.SmartToolsMenu.ShowSmartToolEventArgs e)
		{
			CurrentCtrl = e.Ctrl;
			// The overlay is shown over a pro tool while locked, and hidden for free tools or once
			// unlocked.
			if (e.IsProTool && (Protector.Instance.State == Protector.eProtectState.Locked))
			{
				ProGrid.Visibility = Visibility.Visible;
			}
			else
			{
				ProGrid.Visibility = Visibility.Hidden;
			}
		}

		public System.Windows.Controls.Control CurrentCtrl
		{
			get
			{
				return (System.Windows.Controls.Control)ContentCtrl.Content;
			}
			set
			{
				ContentCtrl.Content = value;
			}
		}

		MessageBoxResult MessageBox_ShowMessageBox(string text, string title, MessageBoxButton buttons, bool showBackup)
		{
			// Invoke is synchronous, so a worker thread blocks here until the user answers on the
			// UI thread and then gets the result.
			return (MessageBoxResult)Dispatcher.Invoke(new Core.MessageBox.Delegate_Show(Event_ShowMessageBox), text, title, buttons, showBackup);
		}

		MessageBoxResult Event_ShowMessageBox(string text, string title, MessageBoxButton buttons, bool showBackup)
		{
			return Core.MessageBox.ShowDispatched(text, title, buttons, showBackup);
		}

		void ShowFirework()
		{
			Dispatcher.Invoke(Firework.StartFire);
		}

		public void FireworkStopped()
		{
			// Either threshold is enough. For example, SuccessCount 3 with SessionSuccessCount 2
			// qualifies.
			if (Core.Firework.SuccessCount >= 5 || Core.Firework.SessionSuccessCount >= 2)
			{
				if (!Protector.Instance.PromptUserToRateApp())
				{
					// The lifetime count restarts only when no rating prompt was shown.
					Core.Firework.SuccessCount = 0;
				}
				if (!Protector.Instance.RateAppMessageBoxShown)
				{
					DispatcherTimer t = new DispatcherTimer
					{
						Interval = TimeSpan.FromMilliseconds(3000),
					};
					// The timer stops itself on its first tick, so the upgrade prompt appears
					// once, three seconds later.
					t.Tick += (s, e) => { ((DispatcherTimer)s).Stop(); Protector.Instance.PromptToUpgrade(); };
					t.Start();
				}
			}
		}
		#endregion

		#region EventHandler

		private void BtnPro_Click(object sender, RoutedEventArgs e)
		{
			ClickUnlock();
		}
		public void ClickUnlock()
		{
			// Marks the window as modal so Deactivated darkens it while Protector's unlock UI is
			// in front. It is cleared after the state refresh.
			Tag = "modal";
			var cursor = Cursor;
			Cursor = Cursors.Wait;

			if (Protector.Instance.Unlock())
				Core.Firework.Fire(false);

			CheckIfUnlocked();
			Cursor = cursor;
			Tag = "";
		}
		/// <summary>
		/// Only hides ProGrid. Showing it again is left to SmartToolsMenu_ShowSmartTool.
		/// </summary>
		public void CheckIfUnlocked()
		{
			Logger.Instance.Debug("CheckIfUnlocked");
			if (Protector.Instance.State == Protector.eProtectState.Unlocked)
			{
				ProGrid.Visibility = Visibility.Hidden;
			}
			Headline.CheckIfUnlocked();
			Logger.Instance.Debug("CheckIfUnlocked done");
		}

		public void Darken(bool SetActive = true)
		{
			if (SetActive)
				DarkenGrid.Visibility = Visibility.Visible;
			else
				DarkenGrid.Visibility = Visibility.Hidden;
		}

		#endregion
	}
}
