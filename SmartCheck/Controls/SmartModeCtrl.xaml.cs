/*
 * A WPF control that shows one ISmartMode as a card with a split caption, a description, an on/off
 * logo, a switch and a settings button. The constructor does all the setup: it picks logo images
 * by mode Id, swaps in any custom switch the mode supplies, and hides controls by availability and
 * by the lock state of the shared SmartProtect.Protector singleton. Mode state changes arrive on
 * StateChange, are queued onto the UI thread, and then refresh the switch and the logo. Clicks on
 * the switch, on a locked step or on config either act directly or fall back to BtnPro_Click,
 * which calls Unlock and clears the locks if the protector is then Unlocked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LorvoTia.Core.Interfaces;
using System.ComponentModel;
using System.IO;
using System.Windows.Automation.Peers;
using LorvoTia.Core.Helpers;
using LorvoTia.Core;
using LorvoTia.Core.Controls;
using static SmartCheck.Controls.SmartCtrl;
using System.Diagnostics;

namespace SmartCheck.Controls
{
    /// <summary>
    /// Interaction logic for SmartModeCtrl.xaml
    /// </summary>
    public partial class SmartModeCtrl
    {
        /// <summary>
        /// Set only for the four known mode Ids; for any other Id both stay null and RefreshLogo
        /// leaves Logo.Source untouched.
        /// </summary>
        public BitmapImage LogoOn;
        public BitmapImage LogoOff;

        /// <summary>
        /// Dependency properties so that the XAML can bind to them through DataContext, which the
        /// constructor sets to this control.
        /// </summary>
        public static readonly DependencyProperty CaptionBigProperty = DependencyProperty.Register("CaptionBig", typeof(string), typeof(SmartModeCtrl));
        public string CaptionBig
        {
            get { return (string)GetValue(CaptionBigProperty); }
            set { SetValue(CaptionBigProperty, value); }
        }
        public static readonly DependencyProperty CaptionSmallProperty = DependencyProperty.Register("CaptionSmall", typeof(string), typeof(SmartModeCtrl));
        public string CaptionSmall
        {
            get { return (string)GetValue(CaptionSmallProperty); }
            set { SetValue(CaptionSmallProperty, value); }
        }
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SmartModeCtrl));
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        public static readonly DependencyProperty IconSrcProperty = DependencyProperty.Register("IconSrc", typeof(string), typeof(SmartModeCtrl));
        public string IconSrc
        {
            get { return (string)GetValue(IconSrcProperty); }
            set { SetValue(IconSrcProperty, value); }
        }

        /// <summary>
        /// Assigned once in the constructor; all handlers read State, IsFree and ConfigCtrl from
        /// it.
        /// </summary>
        ISmartMode SmartMode { get; set; }

        /// <summary>
        /// Raised only from BtnConfig_Click, with the mode's ConfigCtrl as the detail control.
        /// </summary>
        public event SmartCtrl.ShowDetailEventHandler ShowDetail;

        /// <summary>
        /// Non-null only when the mode's custom switch is a StepSwitch; BtnPro_Click checks this
        /// before clearing its locked steps.
        /// </summary>
        StepSwitch _customStepSwitch;

        /// <summary>
        /// The logo fields are plain fields and need no XAML elements, so they are set before
        /// InitializeComponent, while everything that touches BtnSwitch, BtnConfig or the images
        /// has to come after it.
        /// </summary>
        public SmartModeCtrl(ISmartMode smartMode)
        {
            this.SmartMode = smartMode;
            this.DataContext = this;

            if (SmartMode.Id == "InstantBoostBase")
            {
                LogoOn = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "flame_on.png")));
                LogoOff = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "flame_off.png")));
            }
            else if (SmartMode.Id == "PowerSaverBase")
            {
                LogoOn = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "power_on.png")));
                LogoOff = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "power_off.png")));
            }
            else if (SmartMode.Id == "OnlineShieldBase")
            {
                LogoOn = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "shield_on.png")));
                LogoOff = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "shield_off.png")));
            }
            else if (SmartMode.Id == "GameBoostBase")
            {
                LogoOn = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "gameboost_on.png")));
                LogoOff = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "gameboost_off.png")));
            }

            InitializeComponent();

            // Only a SmartModeBase can supply a custom switch; other ISmartMode implementations
            // keep the standard BtnSwitch.
            Control customSwitch = null;
            SmartModeBase smartModeBase = SmartMode as SmartModeBase;
            if (smartModeBase != null)
            {
                customSwitch = smartModeBase.CreateCustomSwitch();
            }
            if (customSwitch != null)
            {
                // The custom switch takes over BtnSwitch's place in the same parent Grid, at row
                // 1, column 1, spanning two rows, after BtnSwitch is collapsed.
                BtnSwitch.Visibility = Visibility.Collapsed;

                customSwitch.HorizontalAlignment = HorizontalAlignment.Left;
                customSwitch.Width = 220;
                Grid.SetRow(customSwitch, 1);
                Grid.SetColumn(customSwitch, 1);
                Grid.SetRowSpan(customSwitch, 2);

                ((Grid)BtnSwitch.Parent).Children.Add(customSwitch);
                _customStepSwitch = customSwitch as StepSwitch;

                if (_customStepSwitch != null)
                {
                    bool[] premiumSteps = smartModeBase.PremiumSteps;
                    // Premium steps are only locked while the protector is Locked; with an
                    // Unlocked protector or null PremiumSteps, every step stays selectable.
                    if (premiumSteps != null && SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Locked)
                    {
                        _customStepSwitch.LockedSteps = premiumSteps;

                        // if current step is premium-step, step to last free-step
                        if (_customStepSwitch.CurrentStep < premiumSteps.Length && premiumSteps[_customStepSwitch.CurrentStep] == true)
                        {
                            for (int i = premiumSteps.Length - 1; i >= 0; i--)
                            {
                                if (!premiumSteps[i])
                                {
                                    _customStepSwitch.CurrentStep = i;
                                    break;
                                }
                            }
                        }
                    }

                    // Selecting a locked step starts the same unlock flow as the Pro path.
                    _customStepSwitch.StepLocked += StepSwitch_StepLocked;
                }
            }

            // Splits Name at the last capital letter after index 0, or earlier at the first pair
            // of adjacent capitals, where the second half starts with the first of the pair. For
            // example, "InstantBoost" gives "Instant" and "Boost", and "GameBoostPRO" gives
            // "GameBoost" and "PRO".
            CaptionBig = SmartMode.Name;
            CaptionSmall = "";
            bool prevIsUpper = false;
            int refIndex = 0;
            for (int i = 1; i < SmartMode.Name.Length; ++i)
            {
                if (Char.IsUpper(SmartMode.Name[i]))
                {
                    refIndex = i;
                    if (prevIsUpper)
                    {
                        CaptionBig = SmartMode.Name.Substring(0, i - 1);
                        CaptionSmall = SmartMode.Name.Substring(i - 1);
                        break;
                    }
                    prevIsUpper = true;
                }
                else
                {
                    prevIsUpper = false;
                }
            }
            // No adjacent capitals were found; refIndex holds the last capital seen. If the name
            // has no capital after its first character, refIndex stays 0 and the whole name stays
            // in CaptionBig.
            if (CaptionSmall == "" && refIndex > 0)
            {
                CaptionBig = SmartMode.Name.Substring(0, refIndex);
                CaptionSmall = SmartMode.Name.Substring(refIndex);
            }

            Description = SmartMode.Description;

            // The initial state is read right after subscribing; the Changing state disables the
            // switch until a later StateChange arrives.
            SmartMode.StateChange += SmartMode_StateChange;
            BtnSwitch.IsChecked = (SmartMode.State == ISmartMode.eSmartModeState.On);
            BtnSwitch.IsEnabled = (SmartMode.State != ISmartMode.eSmartModeState.Changing);

            // Without a config control, both settings button pairs are hidden. Otherwise only one
            // pair shows: the top pair for GameBoostBase and the other pair for every other mode.
            if (!SmartMode.CtrlAvailable)
            {
                BtnConfig.Visibility = Visibility.Hidden;
                ImgDetails.Visibility = Visibility.Hidden;
                BtnConfigTop.Visibility = Visibility.Hidden;
                ImgDetailsTop.Visibility = Visibility.Hidden;
            }
            else
            {
                if (SmartMode.Id == "GameBoostBase")
                {
                    BtnConfig.Visibility = Visibility.Hidden;
                    ImgDetails.Visibility = Visibility.Hidden;
                }
                else
                {
                    BtnConfigTop.Visibility = Visibility.Hidden;
                    ImgDetailsTop.Visibility = Visibility.Hidden;
                }
            }

            // A non-free mode under a Locked protector gets a locked switch, and both settings
            // pairs are hidden, whatever the earlier branch chose.
            if (!SmartMode.IsFree)
            {
                if (SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Locked)
                {
                    BtnSwitch.IsLocked = true;
                    BtnConfig.Visibility = Visibility.Hidden;
                    ImgDetails.Visibility = Visibility.Hidden;
                    BtnConfigTop.Visibility = Visibility.Hidden;
                    ImgDetailsTop.Visibility = Visibility.Hidden;
                }
            }

            // Must follow the IsChecked assignment above, because RefreshLogo picks the image from
            // BtnSwitch.IsChecked.
            RefreshLogo();

            this.Loaded += SmartModeCtrl_Loaded;
        }

        /// <summary>
        /// Shows LogoOn when the switch is checked and LogoOff otherwise; a null image keeps the
        /// current source.
        /// </summary>
        private void RefreshLogo()
        {
            if (BtnSwitch.IsChecked)
            {
                if (LogoOn != null)
                {
                    Logo.Source = LogoOn;
                }
            }
            else
            {
                if (LogoOff != null)
                {
                    Logo.Source = LogoOff;
                }
            }
        }

        /// <summary>
        /// Both settings icons are loaded each time the control raises Loaded, and a debug log line
        /// is written.
        /// </summary>
        void SmartModeCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            ImgDetails.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "IconSettings.png")));
            ImgDetailsTop.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "IconSettings.png")));
            Logger.Instance.Debug("SmartModeCtrl_Loaded", "SmartModeCtrl_Loaded");
        }

        delegate void Update_StateChangeDelegate(object sender, ISmartMode.SmartModeStateChangeEventArgs e);
        /// <summary>
        /// Reads SmartMode.State when it runs instead of using the event args, so a queued update
        /// shows the latest state.
        /// </summary>
        void Update_StateChange(object sender, ISmartMode.SmartModeStateChangeEventArgs e)
        {
            BtnSwitch.IsChecked = (SmartMode.State == ISmartMode.eSmartModeState.On);
            BtnSwitch.IsEnabled = (SmartMode.State != ISmartMode.eSmartModeState.Changing);
            RefreshLogo();
        }

        /// <summary>
        /// StateChange may be raised off the UI thread; BeginInvoke queues the update on the
        /// control's Dispatcher without waiting for it.
        /// </summary>
        private void SmartMode_StateChange(object sender, ISmartMode.SmartModeStateChangeEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Update_StateChangeDelegate(Update_StateChange), new object[] { sender, e });
        }

        /// <summary>
        /// Marks the main window Tag as "modal" and shows a wait cursor for the duration of Unlock,
        /// then restores both. On a successful Unlock it fires the firework and calls
        /// UnlockableWindow.CheckIfUnlocked.
        /// </summary>
        private void BtnPro_Click()
        {
            (Application.Current.MainWindow).Tag = "modal";

            var oldC = Application.Current.MainWindow.Cursor;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

            if (SmartProtect.Protector.Instance.Unlock())
            {
                LorvoTia.Core.Firework.Fire();
                UnlockableWindow.CheckIfUnlocked();
            }

            // Locks are cleared from the protector's state after the attempt, so a failed Unlock
            // leaves the switch and the premium steps locked.
            if (SmartMode.IsFree || SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Unlocked)
            {
                BtnSwitch.IsLocked = false;
            }
            if (_customStepSwitch != null && SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Unlocked)
            {
                _customStepSwitch.LockedSteps = null;
            }

            Application.Current.MainWindow.Cursor = oldC;

            (Application.Current.MainWindow).Tag = "";
        }

        /// <summary>
        /// Free modes, or any mode with an Unlocked protector, start switching at once. Otherwise
        /// the unlock flow runs, but StartSwitch is not called even if Unlock succeeds, so the user
        /// has to click again.
        /// </summary>
        private void BtnSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (SmartMode.IsFree || SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Unlocked)
            {
                BtnSwitch.IsLocked = false;
                SmartMode.StartSwitch();
            }
            else
            {
                BtnSwitch.IsLocked = true;
                BtnPro_Click();
            }
        }

        void StepSwitch_StepLocked(object sender, StepSwitch.StepLockedEventArgs e)
        {
            BtnPro_Click();
        }

        /// <summary>
        /// Only the protector state is checked here, not IsFree, so under a Locked protector even a
        /// free mode goes to the unlock flow instead of showing its config.
        /// </summary>
        private void BtnConfig_Click(object sender, RoutedEventArgs e)
        {
            if (SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Unlocked)
            {
                ShowDetail(SmartMode, new ShowDetailCtrlEventArgs() { DetailCtrl = SmartMode.ConfigCtrl });
            }
            else
            {
                BtnPro_Click();
            }
        }
    }
}
