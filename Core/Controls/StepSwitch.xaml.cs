/*
 * Draws a horizontal selector split into equal-width slots, one per step (four until Setup
 * supplies icons), with a knob that sits centred over the chosen slot and shows that slot's icon.
 * Slot visuals are built in code inside MainGrid and placed by absolute left margins: transparent
 * hit areas with tooltips, plus either a faded icon or a lock badge. They are inserted beneath
 * Knob, and every width change, Setup call or LockedSteps assignment tears them down and rebuilds
 * them. Clicks map the X position to a slot and either raise StepLocked or move CurrentStep, which
 * raises StepChanged; mouse movement only drives hover opacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Interaction logic for StepSwitch.xaml
    /// </summary>
    public partial class StepSwitch : UserControl
    {
        public StepSwitch()
        {
            InitializeComponent();

            // These arrays are sized to the default step count so that the removal loop in
            // CreateBackgroundIcons, and the LockedSteps and SizeChanged paths, have non-null
            // arrays before Setup runs.
            _stepIcons = new ImageSource[_stepCount];
            _stepTooltips = new string[_stepCount];
            _bgIcons = new Image[_stepCount];
        }

        #region Events
        public delegate void StepChangedEventHandler(object sender, StepChangedEventArgs e);
        public delegate void StepLockedEventHandler(object sender, StepLockedEventArgs e);

        public class StepChangedEventArgs : EventArgs
        {
            public int OldStep { get; set; }
            public int NewStep { get; set; }
        }

        public class StepLockedEventArgs : EventArgs
        {
            public int LockedStep { get; set; }
        }

        public event StepChangedEventHandler StepChanged;
        public event StepLockedEventHandler StepLocked;
        #endregion Events

        #region Fields
        /// <summary>
        /// This is the number of equal slots. Every position and hit calculation divides the grid
        /// width by it, and Setup replaces it with the icon count.
        /// </summary>
        private int _stepCount = 4;
        private int _currentStep;
        /// <summary>
        /// A value of -1 means no slot is hovered, so UpdateBackgroundIcons matches no index.
        /// </summary>
        private int _currentHoverStep = -1;
        private ImageSource[] _stepIcons;
        private string[] _stepTooltips;
        private Image[] _bgIcons;
        private Border[] _hitAreas;
        /// <summary>
        /// This may be null or shorter than the step count; missing entries count as unlocked.
        /// </summary>
        private bool[] _lockedSteps;
        /// <summary>
        /// An entry is non-null only for a locked slot, while _bgIcons holds null there, so after a
        /// rebuild each slot has exactly one of the two.
        /// </summary>
        private Grid[] _lockIcons;
        #endregion Fields

        #region Properties
        public int CurrentStep
        {
            get => _currentStep;
            set
            {
                // Out-of-range values are ignored and raise no event. A new in-range value moves
                // the knob, refreshes icon opacities and then raises StepChanged with the old and
                // new index.
                if (value >= 0 && value < _stepCount && value != _currentStep)
                {
                    int oldStep = _currentStep;
                    _currentStep = value;
                    UpdateKnobPosition();
                    UpdateBackgroundIcons();

                    // Raise event
                    StepChanged?.Invoke(this, new StepChangedEventArgs
                    {
                        OldStep = oldStep,
                        NewStep = value
                    });
                }
                else if (value >= 0 && value < _stepCount)
                {
                    // Allow setting even if it's the same step (for initialization)
                    _currentStep = value;
                    // No StepChanged is raised on this path, so reassigning the same step only
                    // re-lays out the knob and icons.
                    UpdateKnobPosition();
                    UpdateBackgroundIcons();
                }
            }
        }

        private int CurrentHoverStep
        {
            get => _currentHoverStep;
            set
            {
                // MouseMove sets in-range values and MouseLeave sets -1. An unchanged in-range
                // value skips the refresh.
                if (value >= 0 && value < _stepCount)
                {
                    if (value != _currentHoverStep)
                    {
                        _currentHoverStep = value;
                        UpdateBackgroundIcons();
                    }
                }
                else // hover is unset
                {
                    // Any out-of-range value, including -1, clears the hover and refreshes every
                    // time, even when the hover is already cleared.
                    _currentHoverStep = -1;
                    UpdateBackgroundIcons();
                }
            }
        }

        public bool[] LockedSteps
        {
            get => _lockedSteps;
            set
            {
                // The caller's array is kept as is. Later edits to its elements affect clicks at
                // once, but the visuals only follow at the next rebuild (resize, Setup or a new
                // assignment).
                _lockedSteps = value;
                // Only recreate if we already have icons (after Setup was called)
                if (_stepIcons != null && _stepIcons.Length > 0)
                {
                    // Order matters here: the slot elements must exist before
                    // UpdateBackgroundIcons sets their opacity.
                    CreateBackgroundIcons();
                    UpdateKnobPosition();
                    UpdateBackgroundIcons();
                }
            }
        }
        #endregion Properties

        #region Interaction logic
        /// <summary>
        /// Assign 4 icons, use for fan and led shine mode settings, for "Silent","Balance","Perfomance" and "Full Speed" setting locations
        /// </summary>
        /// <param name="icons">Array of ImageSource with length of 4</param>
        public void Setup(ImageSource[] icons, string[] tooltips)
        {
            // The step count follows the icon array. The tooltips array must have at least as many
            // entries, since CreateBackgroundIcons indexes it by step.
            _stepCount = icons.Length;
            _stepIcons = icons;
            _stepTooltips = tooltips;

            CreateBackgroundIcons(); // removes the icons of an earlier Setup, then makes the arrays anew
            UpdateKnobPosition();
            UpdateBackgroundIcons();
        }
        /// <summary>
        /// Removes the previous hit areas, icons and lock badges from MainGrid. Then, if the grid
        /// has a width, it creates one hit area per slot plus either a faded icon or a lock badge,
        /// all placed by left margin and inserted below Knob so the knob draws on top.
        /// </summary>
        private void CreateBackgroundIcons()
        {
            // Remove existing
            for (int i = 0; i < _bgIcons.Length; i++)
            {
                if (_bgIcons[i] != null)
                {
                    MainGrid.Children.Remove(_bgIcons[i]);
                }
            }

            if (_lockIcons != null)
            {
                for (int i = 0; i < _lockIcons.Length; i++)
                {
                    if (_lockIcons[i] != null)
                    {
                        MainGrid.Children.Remove(_lockIcons[i]);
                    }
                }
            }

            if (_hitAreas != null)
            {
                for (int i = 0; i < _hitAreas.Length; i++)
                {
                    if (_hitAreas[i] != null)
                    {
                        MainGrid.Children.Remove(_hitAreas[i]);
                    }
                }
            }

            // Before the first layout ActualWidth is 0. At that point the old elements are already
            // gone and nothing is built, so the SizeChanged handler rebuilds once a width exists.
            double currentWidth = MainGrid.ActualWidth;
            if (currentWidth <= 0)
            {
                return;
            }

            // Recreate all arrays
            _hitAreas = new Border[_stepCount];
            _lockIcons = new Grid[_stepCount];
            _bgIcons = new Image[_stepCount];

            // Example: a width of 400 with 4 steps gives 100 per slot, so slot 2's hit area starts
            // at margin 200.
            double stepWidth = currentWidth / _stepCount;

            for (int i = 0; i < _stepCount; i++)
            {
                bool isLocked = _lockedSteps != null && i < _lockedSteps.Length && _lockedSteps[i];

                // Create hit area 
                Border hitArea = new Border
                {
                    Background = Brushes.Transparent,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Width = stepWidth,
                    Margin = new Thickness(i * stepWidth, 0, 0, 0),
                    ToolTip = new TextBlock
                    {
                        Text = _stepTooltips[i],
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 300
                    }
                };

                // Insert hit area before knob
                int knobIndex = MainGrid.Children.IndexOf(Knob);
                // Each insert shifts Knob one position later, which is why its index is looked up
                // again before every insert below.
                MainGrid.Children.Insert(knobIndex, hitArea);
                _hitAreas[i] = hitArea;

                // Create lock icon for locked steps
                if (isLocked)
                {
                    Grid lockIcon = CreateLockIcon(stepWidth, i);
                    knobIndex = MainGrid.Children.IndexOf(Knob);
                    MainGrid.Children.Insert(knobIndex, lockIcon);
                    _lockIcons[i] = lockIcon;
                    _bgIcons[i] = null; // No background icon for locked steps
                }
                else
                {
                    // Create normal image icon
                    Image img = new Image
                    {
                        Width = 28,
                        Height = 28,
                        Source = _stepIcons[i],
                        Opacity = 0.3,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Center,
                        IsHitTestVisible = false
                    };

                    RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);

                    // This centres the 28-pixel icon in its slot. With 100-pixel slots, slot 1
                    // gets 100 + (100 - 28) / 2 = 136.
                    double leftMargin = i * stepWidth + (stepWidth - img.Width) / 2;
                    img.Margin = new Thickness(leftMargin, 0, 0, 0);

                    // Insert icon before knob
                    knobIndex = MainGrid.Children.IndexOf(Knob);
                    MainGrid.Children.Insert(knobIndex, img);
                    _bgIcons[i] = img;
                    _lockIcons[i] = null;
                }
            }
        }

        /// <summary>
        /// Builds a badge sized from the grid height and centred in the given slot: a ring drawn as
        /// a tall rounded border, with a label block overlapping its lower half.
        /// </summary>
        private Grid CreateLockIcon(double stepWidth, int stepIndex)
        {
            double iconWidth = MainGrid.ActualHeight * 0.3;
            double iconHeight = MainGrid.ActualHeight * 0.2;

            // The floors keep stroke and corners at 2 pixels or more on small controls. Example: a
            // height of 50 gives an icon of 15 by 10, a stroke of max(2, 2.5) = 2.5 and a corner
            // of max(2, 2) = 2.
            double strokeThickness = Math.Max(2, MainGrid.ActualHeight * 0.05);
            double cornerRadius = Math.Max(2, MainGrid.ActualHeight * 0.04);

            // Shackle (circular)
            double shackleDiameter = iconWidth - 4;

            double shackleHeight = shackleDiameter * 1.4;
            // The label block is pushed down by half the ring height, so the grid only needs half
            // the ring plus the block. At height 50 the ring is 11 wide and 15.4 tall, giving 7.7
            // + 10 = 17.7.
            double totalHeight = shackleHeight / 2 + iconHeight;

            Grid lockGrid = new Grid
            {
                Width = iconWidth,
                Height = totalHeight,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false,
                Opacity = 1.0
            };

            // Position centered within this step
            double leftMargin = stepIndex * stepWidth + (stepWidth - iconWidth) / 2;
            lockGrid.Margin = new Thickness(leftMargin, 0, 0, 0);

            // Shackle border
            Border shackle = new Border
            {
                Width = shackleDiameter,
                Height = shackleHeight,
                CornerRadius = new CornerRadius(shackleDiameter / 2),
                BorderBrush = Brushs.Yellow,
                BorderThickness = new Thickness(strokeThickness),
                Background = Brushes.Transparent,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0)
            };

            // "PRO" text inside badge (centered)
            TextBlock proText = new TextBlock
            {
                Text = "PRO",
                Foreground = Brushs.Bright,
                FontFamily = Fonts.Bold,
                FontSize = MainGrid.ActualHeight * 0.12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // "PRO" badge below the shackle
            Border badgePRO = new Border
            {
                Width = iconWidth,
                Height = iconHeight,
                CornerRadius = new CornerRadius(cornerRadius),
                Background = Brushs.Yellow,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, shackleHeight / 2, 0, 0),
                Child = proText
            };

            // Assemble lock icon
            lockGrid.Children.Add(shackle);
            lockGrid.Children.Add(badgePRO);

            return lockGrid;
        }

        /// <summary>
        /// Centres the knob over the current slot and gives it that slot's icon. It does nothing
        /// until the grid has a width.
        /// </summary>
        private void UpdateKnobPosition()
        {
            double currentWidth = MainGrid.ActualWidth;
            if (currentWidth <= 0)
            {
                return;
            }

            double stepWidth = currentWidth / _stepCount;
            // Example: width 400, 4 steps, knob width 40 and step 2 give 200 + (100 - 40) / 2 =
            // 230.
            double knobMargin = _currentStep * stepWidth + (stepWidth - Knob.Width) / 2;

            Knob.Margin = new Thickness(knobMargin, 0, 0, 0);

            // Update knob icon
            if (_stepIcons != null && _currentStep < _stepIcons.Length)
            {
                // The length check keeps an icon array shorter than the current step from being
                // indexed.
                KnobIcon.Source = _stepIcons[_currentStep];
            }
        }

        /// <summary>
        /// Opacity encodes each slot's state. The current slot's icon is hidden because the knob
        /// already shows it, a hovered icon is fully opaque and the others stay at 0.3. Lock badges
        /// ignore hover and are only hidden under the knob.
        /// </summary>
        private void UpdateBackgroundIcons()
        {
            for (int i = 0; i < _stepCount; i++)
            {
                bool isCurrentStep = (i == _currentStep);
                bool isHoverStep = (i == _currentHoverStep);

                // Background image icons
                if (_bgIcons != null && i < _bgIcons.Length && _bgIcons[i] != null)
                {
                    _bgIcons[i].Opacity = isCurrentStep ? 0.0 : (isHoverStep ? 1.0 : 0.3);
                }

                // Lock icons (high opacity when visible)
                if (_lockIcons != null && i < _lockIcons.Length && _lockIcons[i] != null)
                {
                    _lockIcons[i].Opacity = isCurrentStep ? 0.0 : 1.0;
                }
            }
        }
        #endregion Interaction logic

        /// <summary>
        /// Maps the click to a slot by truncating X divided by the slot width. A locked slot raises
        /// StepLocked and leaves the step unchanged; any other new slot goes through CurrentStep,
        /// which raises StepChanged.
        /// </summary>
        private void MainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double clickX = e.GetPosition(MainGrid).X;
            double currentWidth = MainGrid.ActualWidth;
            double stepWidth = currentWidth / _stepCount;

            // Determine which step was clicked
            int newStep = (int)(clickX / stepWidth);
            // Clamping covers clicks on the right edge or beyond. X = 400 with 100-pixel slots
            // gives 4, which is clamped to 3.
            newStep = Math.Max(0, Math.Min(_stepCount - 1, newStep));

            // Check if clicked on a locked step
            if (_lockedSteps != null && newStep < _lockedSteps.Length && _lockedSteps[newStep])
            {
                // Raise locked event instead of changing step
                StepLocked?.Invoke(this, new StepLockedEventArgs { LockedStep = newStep });
                return; // Don't change the step
            }

            // Clicking the current slot does nothing, so the setter's same-value relayout path is
            // never reached from here.
            if (newStep != _currentStep) // invoke only if is new step
            {
                this.CurrentStep = newStep;
            }
        }

        /// <summary>
        /// Every slot element is positioned by an absolute margin computed from the width, so a
        /// resize rebuilds them all rather than moving them.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recalculate positions when size changes
            if (_stepIcons != null && _stepIcons.Length > 0)
            {
                CreateBackgroundIcons();
                UpdateKnobPosition();
                UpdateBackgroundIcons();
            }
        }

        /// <summary>
        /// Uses the same slot mapping and clamping as the click handler. Locked slots get hovered
        /// too, though their badges ignore hover.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            double mouseX = e.GetPosition(MainGrid).X;
            double currentWidth = MainGrid.ActualWidth;
            double stepWidth = currentWidth / _stepCount;

            // Determine which step is hovered
            int newStep = (int)(mouseX / stepWidth);
            newStep = Math.Max(0, Math.Min(_stepCount - 1, newStep));

            CurrentHoverStep = newStep;
        }

        /// <summary>
        /// Clears the hover so every non-current icon returns to 0.3.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            CurrentHoverStep = -1;
        }
    }
}
