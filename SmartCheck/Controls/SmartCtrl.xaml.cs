/*
 * Hosts a grid of check controls and a grid of mode controls, rolls their progress up into one
 * progress indicator, and runs a button that starts every eligible check. Each check added is
 * wrapped in a SmartCheckCtrl whose ShowDetail, ProgressChange and StateChange events route back
 * here, and state changes are passed on through this control's own StateChange event. Progress is
 * averaged over every check that has reported since the last completed run, and the indicator's
 * final state is picked from the checks' results once that average reaches 1. Resizing picks one
 * of three layout tiers and records the row height that later check rows must use. The pro panel
 * is shown or hidden from the protector state on load, on the static unlock notification and after
 * the pro button is clicked.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LorvoTia.Core;
using LorvoTia.Core.Interfaces;
using SmartProtect;
using LorvoTia.Core.Helpers;
#endregion

namespace SmartCheck.Controls {
    public partial class SmartCtrl : UserControl {
        /// <summary>
        /// Carries the control that a check or mode wants shown in a modal dialog.
        /// </summary>
        public class ShowDetailCtrlEventArgs : EventArgs {
            public Control DetailCtrl { get; set; }
        }
        public delegate void ShowDetailEventHandler(object sender, ShowDetailCtrlEventArgs e);
        /// <summary>
        /// Counts the checks added so far rather than holding a column index; its parity picks the
        /// column and decides when a new row starts.
        /// </summary>
        private int currentCol = 0;
        /// <summary>
        /// Height for check rows added later, kept equal to the height the current size tier gave
        /// the existing rows so all rows match.
        /// </summary>
        private int rowDefGridLength = 120;
        List<ISmartCheck> SmartChecks = new List<ISmartCheck>();
        /// <summary>
        /// Goes up for each Bad result and down for any other result, and is never allowed below
        /// zero.
        /// </summary>
        private int OpenIssuesCount = 0;

        public SmartCtrl() {
            Logger.Instance.Debug("SmartCtrl");
            InitializeComponent();
            Loaded += SmartCtrl_Loaded;
            MainProgress.Loaded += new RoutedEventHandler(MainProgress_Loaded);
            // Subscribes to the static unlock notification so an unlock raised elsewhere also
            // updates this control's pro panel.
            LorvoTia.Core.UnlockableWindow.CheckIfUnlockedMainWindow += new LorvoTia.Core.UnlockableWindow.DelegateCheckIfUnlocked(CheckIfUnlocked);
            SizeChanged += SmartCtrl_SizeChanged;
        }

        /// <summary>
        /// Tiers run by new height: below 600, below 680, and the rest; for example a height of 650
        /// falls in the middle tier, giving a 380 button, a 340 progress ring and 120-pixel rows.
        /// </summary>
        void SmartCtrl_SizeChanged(object sender, SizeChangedEventArgs e) {
            Logger.Instance.Debug("SmartCtrl_SizeChanged");
            if (e.NewSize.Height < 600) {
                if (Protector.Instance.IsOnSale) {
                    MainGrid.Margin = new Thickness(30, 40, 30, 0);
                    MainGrid.RowDefinitions[1].Height = new GridLength(180, GridUnitType.Pixel);
                    BtnCheckAll.Width = 270;
                    BtnCheckAll.Height = 270;
                    MainProgress.Width = 230;
                    MainProgress.Height = 230;
                } else {
                    MainGrid.Margin = new Thickness(30, 10, 30, 10);
                    MainGrid.RowDefinitions[1].Height = new GridLength(180, GridUnitType.Pixel);
                    BtnCheckAll.Width = 290;
                    BtnCheckAll.Height = 290;
                    MainProgress.Width = 250;
                    MainProgress.Height = 250;
                }
                // Existing rows are resized here, and the height is stored so AddSmartCheck gives
                // new rows the same size.
                foreach (RowDefinition rowDef in GridSmartCheck.RowDefinitions) {
                    rowDef.Height = new GridLength(80);
                }
                rowDefGridLength = 80;
            }
            else if (e.NewSize.Height < 680) {
                if (Protector.Instance.IsOnSale) {
                    MainGrid.Margin = new Thickness(30, 30, 30, 5);
                }
                else {
                    MainGrid.Margin = new Thickness(30, 15, 30, 15);
                }
                MainGrid.RowDefinitions[1].Height = new GridLength(180, GridUnitType.Pixel);
                BtnCheckAll.Width = 380;
                BtnCheckAll.Height = 380;
                MainProgress.Width = 340;
                MainProgress.Height = 340;
                foreach (RowDefinition rowDef in GridSmartCheck.RowDefinitions) {
                    rowDef.Height = new GridLength(120);
                }
                rowDefGridLength = 120;
            }
            else {
                MainGrid.Margin = new Thickness(30, 50, 30, 20);
                MainGrid.RowDefinitions[1].Height = new GridLength(220, GridUnitType.Pixel);
                BtnCheckAll.Width = 420;
                BtnCheckAll.Height = 420;
                MainProgress.Width = 380;
                MainProgress.Height = 380;
                foreach (RowDefinition rowDef in GridSmartCheck.RowDefinitions) {
                    rowDef.Height = new GridLength(120);
                }
                rowDefGridLength = 120;
            }
        }

        /// <summary>
        /// Refreshing here as well as on control load ensures the progress control's text and state
        /// are set once it exists.
        /// </summary>
        private void MainProgress_Loaded(object sender, RoutedEventArgs e) {
            RefreshCheckAllBtn();
        }

        private void SmartCtrl_Loaded(object sender, RoutedEventArgs e) {
            Logger.Instance.Debug("SmartCtrl_Loaded");

            // The Uri constructor needs an absolute path, so images are built from the absolute
            // resources directory.
            BtnCheckAll.ImgSrc = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "btnOneClick.png")));
            BtnPro.ImgSrc = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "BtnPro.png")));
            CheckIfUnlocked();
            RefreshCheckAllBtn();
        }
        public event ISmartCheck.SmartCheckStateChangeEventHandler StateChange;
        /// <summary>
        /// Checks fill two columns row by row: the first adds row 0 and goes to column 0, the
        /// second shares row 0 in column 1, and the third adds row 1 in column 0.
        /// </summary>
        public void AddSmartCheck(ISmartCheck smartCheck) {
            Logger.Instance.Debug("AddSmartCheck " + smartCheck.Name);
            SmartChecks.Add(smartCheck);
            SmartCheckCtrl oSmartCheck = new SmartCheckCtrl(smartCheck);
            oSmartCheck.ShowDetail += new ShowDetailEventHandler(SmartCheckCtrl_ShowDetail);
            oSmartCheck.ProgressChange += new ISmartCheck.SmartCheckProgressChangeEventHandler(SmartCheckCtrl_ProgressChange);
            oSmartCheck.StateChange += new ISmartCheck.SmartCheckStateChangeEventHandler(SmartCheckCtrl_StateChange);
            if (currentCol % 2 == 0) {
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(this.rowDefGridLength);
                this.GridSmartCheck.RowDefinitions.Add(rd);
            }
            GridSmartCheck.Children.Add(oSmartCheck);
            // The last row is either the one just added or the one the previous even-numbered
            // check opened.
            Grid.SetRow(oSmartCheck, GridSmartCheck.RowDefinitions.Count - 1);
            Grid.SetColumn(oSmartCheck, currentCol % 2);
            currentCol++;
            Logger.Instance.Debug("AddSmartCheck done");
        }
        /// <summary>
        /// Starts only checks whose state is Unkown, Checked or Solved; checks in any other state
        /// are left as they are.
        /// </summary>
        private void CheckAll() {
            foreach (ISmartCheck smartCheck in SmartChecks) {
                if ((smartCheck.State == ISmartCheck.eSmartCheckState.Unkown) || (smartCheck.State == ISmartCheck.eSmartCheckState.Checked) || (smartCheck.State == ISmartCheck.eSmartCheckState.Solved)) {
                    smartCheck.StartAction();
                }
            }
        }
        /// <summary>
        /// The button is enabled only while every check is still Unkown, including when there are
        /// none; once any check has left that state the button is disabled and the progress text is
        /// left untouched.
        /// </summary>
        private void RefreshCheckAllBtn() {
            foreach (ISmartCheck smartCheck in SmartChecks) {
                if (smartCheck.State != ISmartCheck.eSmartCheckState.Unkown) {
                    BtnCheckAll.IsEnabled = false;
                    return;
                }
            }
            MainProgress.SetStateEmpty();
            MainProgress.CurrentText = Properties.Resources.CheckAll;
            BtnCheckAll.IsEnabled = true;
        }
        /// <summary>
        /// Refreshes the button before forwarding so listeners see the control already updated.
        /// </summary>
        private void SmartCheckCtrl_StateChange(object sender, ISmartCheck.SmartCheckStateChangeEventArgs e) {
            if (e.ResultState == ISmartCheck.eResultState.Bad) {
                OpenIssuesCount++;
            }
            else {
                OpenIssuesCount--;
                if (OpenIssuesCount < 0) {
                    OpenIssuesCount = 0;
                }
            }
            RefreshCheckAllBtn();
            StateChange?.Invoke(sender, e);
        }
        /// <summary>
        /// Latest progress per sender, treated as a fraction where 1 means done, reset after each
        /// completed run.
        /// </summary>
        private Dictionary<object, double> _progressObjects = new Dictionary<object, double>();
        /// <summary>
        /// The first report from a sender names that check in the progress text; for example two
        /// checks at 0.5 and 1.0 average to 0.75, shown as 75.
        /// </summary>
        private void SmartCheckCtrl_ProgressChange(object sender, ISmartCheck.SmartCheckProgressChangeEventArgs e) {
            if (_progressObjects.ContainsKey(sender) == false) {
                _progressObjects.Add(sender, e.Progress);
                MainProgress.CurrentText = string.Format(Properties.Resources.SmartCheckCurrent, ((ISmartCheck)sender).Name);
            }
            else {
                _progressObjects[sender] = e.Progress;
            }
            double progress = 0;
            foreach (double d in _progressObjects.Values) {
                progress += d;
            }
            progress = progress / _progressObjects.Keys.Count;

            MainProgress.Value = progress * 100;
            // Clearing the dictionary makes the next run average only its own reports; the state
            // is set to OK if any result is Good, then to WARN if any is Bad, so WARN wins over
            // OK.
            if (progress >= 1) {
                _progressObjects.Clear();
                MainProgress.SetStateUnknown();
                foreach (ISmartCheck smartCheck in SmartChecks) {
                    if (smartCheck.ResultState == ISmartCheck.eResultState.Good) {
                        MainProgress.SetStateOK();
                        break;
                    }
                }
                foreach (ISmartCheck smartCheck in SmartChecks) {
                    if (smartCheck.ResultState == ISmartCheck.eResultState.Bad) {
                        MainProgress.SetStateWARN();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The cast requires the sender to implement ISmartCheck; its display name becomes the
        /// dialog title.
        /// </summary>
        private void SmartCheckCtrl_ShowDetail(object sender, ShowDetailCtrlEventArgs e) {
            LorvoTia.Core.Dialogs.ShowModal(e.DetailCtrl, ((ISmartCheck)sender).DisplayName, 0.8, 0.8, true);
        }
        /// <summary>
        /// Same as the check handler, but the sender must implement ISmartMode.
        /// </summary>
        private void SmartModeCtrl_ShowDetail(object sender, ShowDetailCtrlEventArgs e) {
            LorvoTia.Core.Dialogs.ShowModal(e.DetailCtrl, ((ISmartMode)sender).DisplayName, 0.8, 0.8, true);
        }
        int SmartModesCount { get; set; }
        /// <summary>
        /// Modes get 80-pixel rows, a new one at each even count, and only the first two modes add
        /// star-sized columns; column 1 minus parity puts the first mode in column 1, so mode index
        /// 2 lands in row 1, column 1.
        /// </summary>
        public void AddSmartMode(ISmartMode smartMode) {
            Logger.Instance.Debug("AddSmartMode " + smartMode.Name);
            SmartModeCtrl oSmartMode = new SmartModeCtrl(smartMode);
            oSmartMode.ShowDetail += new ShowDetailEventHandler(SmartModeCtrl_ShowDetail);
            if (SmartModesCount % 2 == 0) {
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(80);
                this.GridSmartModes.RowDefinitions.Add(rd);
            }
            if (SmartModesCount < 2) {
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(1, GridUnitType.Star);
                this.GridSmartModes.ColumnDefinitions.Add(cd);
            }
            GridSmartModes.Children.Add(oSmartMode);
            Grid.SetRow(oSmartMode, SmartModesCount / 2);
            Grid.SetColumn(oSmartMode, 1 - (SmartModesCount % 2));
            SmartModesCount++;
            Logger.Instance.Debug("AddSmartMode done");
        }

        /// <summary>
        /// Refreshing after starting the checks disables the button once any check has changed
        /// state.
        /// </summary>
        private void BtnCheckAll_Click(object sender, RoutedEventArgs e) {
            CheckAll();
            RefreshCheckAllBtn();
        }

        private void MainProgress_Loaded_1(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// The main window's Tag is set to modal and a wait cursor shown for the length of the
        /// unlock, then both are put back.
        /// </summary>
        private void BtnPro_Click(object sender, RoutedEventArgs e) {
            Application.Current.MainWindow.Tag = "modal";
            Cursor currentWindowCursor = Application.Current.MainWindow.Cursor;
            Application.Current.MainWindow.Cursor = Cursors.Wait;
            // On a successful unlock, fireworks play and the static notification goes out, which
            // reaches this control through its subscription; the direct call below updates the
            // panel either way.
            if (Protector.Instance.Unlock()) {
                LorvoTia.Core.Firework.Fire(false);
                UnlockableWindow.CheckIfUnlocked();
            }
            CheckIfUnlocked();
            Application.Current.MainWindow.Cursor = currentWindowCursor;
            Application.Current.MainWindow.Tag = "";
        }

        /// <summary>
        /// Hides the pro panel only in the Unlocked state; any other protector state shows it.
        /// </summary>
        public void CheckIfUnlocked() {
            if (Protector.Instance.State == Protector.eProtectState.Unlocked) {
                ProGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else {
                ProGrid.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
