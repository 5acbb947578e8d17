/*
 * A single shared instance drives the duplicate-finding wizard through Init, Checking, ResultView,
 * Cleaning and Done, and every change of State rebuilds the outer view for the new state. Checking
 * runs a long-running task that lists the files under Folder, groups them by hash, and then either
 * moves forward to the result list or goes back to Init with a message. Cleaning deletes the
 * selected files on another task and reports their count and total size on the next Init screen.
 * The file lister and the hashing algorithm both report into one radial progress bar: listing
 * fills 0–20% and hashing fills 20–99%. Next, Back, Restart and Cancel move between the states,
 * and SetFolder supplies the folder that Checking reads.
 */
using DuplicateFinder.Controls;
using LorvoTia.Core.Controls;
using DuplicateFinder.Model;
using System.Threading.Tasks;
using LorvoTia.Core.Helpers;
using DuplicateFinder.Properties;
using LorvoTia.Core;
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using DuplicateFinder.FileSystem;
using System;
using System.Threading;

namespace DuplicateFinder
{
    internal class DuplicateFinderStateManager
    {
        public enum DuplicateFinderState
        {
            Init,
            Checking,
            ResultView,
            Cleaning,
            Done
        }

        private delegate bool Delegate_SetProgress(double value, string text);
        
        public delegate void IsNextPossibleChangedHandler();
        /// <summary>
        /// Raised by RefreshIsNextPossible only when the freshly computed answer differs from the
        /// cached one.
        /// </summary>
        public event IsNextPossibleChangedHandler IsNextPossibleChanged;
        private string Folder { get; set; } = "";
        /// <summary>
        /// Cached result of the last IsNextPossible call, which RefreshIsNextPossible compares
        /// against.
        /// </summary>
        private bool _IsNextPossible = true;

        /// <summary>
        /// Created once, and the constructor is private, so the tool and its view always share this
        /// state.
        /// </summary>
        public static DuplicateFinderStateManager Instance { get; } = new DuplicateFinderStateManager();
        /// <summary>
        /// The label's text block is created empty; RefreshState fills in its text each time the
        /// wizard enters Init.
        /// </summary>
        private DuplicateFinderStateManager()
        {
            _initLabel = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            _initLabel.Content = new TextBlock()
            {
                FontFamily = LorvoTia.Core.Fonts.Bold,
                FontSize = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(25)
            };
        }

        /// <summary>
        /// Message for the next Init screen. The checking task sets it when nothing is found, and
        /// the cleaning task sets it on success. Init shows it once when cleanSuccess is true.
        /// </summary>
        private string cleanSuccesText = "";
        private bool cleanSuccess = false;
        /// <summary>
        /// One progress control is shared by Checking and Cleaning, and each of them resets it to
        /// 0.
        /// </summary>
        private readonly RadialProgressBig progressCtrl = new RadialProgressBig()
        {
            Margin = new Thickness(50, 50, 50, 50),
            HideMainText = true,
            Height = 240, MinHeight = 240, MaxHeight = 240,
            Width = 240, MinWidth = 240, MaxWidth = 240,
            TextBrush = LorvoTia.Core.Brushs.Bright,
            CurrentTextBrush = LorvoTia.Core.Brushs.Yellow,
            ProgressBarWidth = 16,
            VerticalAlignment = VerticalAlignment.Center
        };
        /// <summary>
        /// Maps a sub-step fraction into an overall percentage as (offset + value * range) * 100.
        /// For example, listing at offset 0 and range 0.2 with value 0.5 gives 10, and hashing at
        /// offset 0.2 and range 0.79 with value 1 gives 99. It returns false once Canceled is set,
        /// so callers can stop their loops.
        /// </summary>
        private bool SetProgress(double offset, double range, double value, string text, bool blocking = false)
        {
            progressCtrl.SetProgressDispatched((offset + (value * range)) * 100, text, blocking);
            return !Canceled;
        }

        /// <summary>
        /// The setter does nothing when the value is unchanged, so assigning the current state
        /// never rebuilds the view or restarts a task.
        /// </summary>
        public DuplicateFinderState State
        {
            get => _state;
            private set
            {
                if (value != _state)
                {
                    _state = value;
                    RefreshState();
                }
            }
        }

        private void RefreshState()
        {
            switch (State)
            {
                case DuplicateFinderState.Init:
                    {
                        BasicOuterView.ResetControl();
                        
                        // cleanSuccess is cleared right after it is read, so a result message
                        // appears only once and later visits show the default text.
                        if (!cleanSuccess) (_initLabel.Content as TextBlock).Text = Resources.InitText;
                        else (_initLabel.Content as TextBlock).Text = cleanSuccesText;
                        cleanSuccess = false;

                        BasicOuterView.AddControl(_initLabel);
                        progressCtrl.SetProgressDispatched(0, "");

                        // Dropping both workers makes the lazy properties create fresh ones for
                        // the next check, each with its progress callback bound again.
                        _fileListCreator = null;
                        _duplicateFinderAlgorithm = null;

                    } break;

                case DuplicateFinderState.Checking:
                    {
                        // Clears any earlier cancel, so SetProgress returns true again for this
                        // run.
                        Canceled = false;
                        BasicOuterView.ResetControl();
                        BasicOuterView.AddControl(progressCtrl);
                        progressCtrl.SetProgressDispatched(0, "");
                        // this check's own token: Canceled is reset by the next check while this task may still run
                        CancellationToken token = (_checkCancelation = new CancellationTokenSource()).Token;

                        // The task never changes State directly. It asks the outer view to go
                        // forward or back when it finishes.
                        Task.Factory.StartNew(() =>
                        {
                            // Get File List
                            DuplicateFinderAlgorithms.GetGroupedByHashes(token, FileListCreator.GetFileList(Folder, token).ToArray());
                            
                            // After a cancel the task just ends, because Cancel has already moved
                            // the state to Init.
                            if (!token.IsCancellationRequested)
                            {
                                // Ensure Result > 0
                                if (DuplicateFinderAlgorithms.Duplicates.Count == 0)
                                {
                                    // With no duplicates, the message depends on whether the
                                    // folder is allowed, and cleanSuccess makes the Init screen
                                    // show it.
                                    if (CleanKeeper.Helpers.DirectoryChecker.IsDirectoryAllowed(Folder)) cleanSuccesText = Resources.ResultEmpty;
                                    else cleanSuccesText = Resources.ResultForbidden;
                                    cleanSuccess = true;
                                    Dispatched_Back();
                                    return;
                                }
                                
                                // Fills the bar to 100% with the build-result text before moving
                                // on to the result list.
                                SetProgress(0, 1, 1, Resources.BuildResult, true);
                                Dispatched_Next();
                            }
                        }, TaskCreationOptions.LongRunning);

                    } break;

                case DuplicateFinderState.ResultView:
                    {
                        BasicOuterView.ResetControl();
                        // A new ResultView is built from the current groups each time this state
                        // is entered.
                        _resultView = new ResultView(DuplicateFinderAlgorithms.Duplicates);
                        BasicOuterView.AddControl(_resultView);
                       
                    } break;

                case DuplicateFinderState.Cleaning:
                    {
                        // Resets both flags, so an earlier cancel or an earlier result message
                        // cannot leak into this run.
                        Canceled = false;
                        cleanSuccess = false;
                        BasicOuterView.ResetControl();
                        BasicOuterView.AddControl(progressCtrl);
                        progressCtrl.SetProgressDispatched(0, "");

                        Task.Factory.StartNew(() =>
                        {
                            // Progress advances per group rather than per file. For example, with
                            // 4 groups every element of the third group reports 3 / 4 = 75%.
                            var totalItems = (double)DuplicateFinderAlgorithms.Duplicates.Count;
                            double currentItem = 0;
                            bool cancelCleaning = false;

                            // Clean
                            int deletedFiles = 0;
                            ulong deletedBytes = 0;

                            foreach (var duplicate in DuplicateFinderAlgorithms.Duplicates)
                            {
                                currentItem += 1;

                                foreach (var fileInfo in duplicate.Elements)
                                {
                                    var deleteConditionSuccess = false;

                                    // Check if file should be deleted
                                    if (fileInfo.IsSelected)
                                    {
                                        // A failed delete is logged and counted as skipped, and
                                        // the loop continues with the next element.
                                        try
                                        {
                                            fileInfo.DeleteFile();
                                            deletedFiles++;
                                            deletedBytes += fileInfo.Size;
                                            deleteConditionSuccess = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Instance.Exception(ex, "DeleteFile");
                                        }
                                    }

                                    // Both texts name the group's original file, whichever element
                                    // was handled.
                                    var progressText = string.Format(Resources.DuplicateSkipped, duplicate.Original.Name);
                                    if (deleteConditionSuccess) progressText = string.Format(Resources.DuplicateDeleted, duplicate.Original.Name);
                                    // SetProgress returns false once Canceled is set; this breaks
                                    // the inner loop, and the flag then breaks the outer one.
                                    if (!SetProgress(0, 1, (currentItem / totalItems), progressText))
                                    {
                                        cancelCleaning = true;
                                        break;
                                    }
                                }
                                if (cancelCleaning) break;
                            }

                            // Canceled is read again here rather than cancelCleaning, so a cancel
                            // that arrives after the last progress report still takes the cancel
                            // path.
                            if (!Canceled)
                            {
                                // The message holds the number of deleted files and their total
                                // size, and cleanSuccess makes the next Init screen show it.
                                cleanSuccesText = string.Format(Resources.ResultText, deletedFiles.ToString(), Globals.SizeInBytesToString(deletedBytes, true));
                                cleanSuccess = true;
                                LorvoTia.Core.Firework.Fire(true);
                                Dispatched_Next();
                            }
                            else
                            {
                                // On cancel, DeleteFilesComplete is called with false before going
                                // back.
                                DuplicateFinderAlgorithms.DeleteFilesComplete(false);
                                Dispatched_Back();
                            }

                        }, TaskCreationOptions.LongRunning);

                    } break;

                // Done needs no setup of its own; Next from Cleaning goes straight to Init.
                case DuplicateFinderState.Done:
                    {

                    } break;

                default:
                    break;
            }
        }

        private Label _initLabel;
        private DuplicateFinderState _state;
        private BasicOuterView _basicOuterView;
        private FileListCreatorNotMft _fileListCreator;
        private DuplicateFinderAlgorithms _duplicateFinderAlgorithm;
        private ResultView _resultView;
        /// <summary>
        /// Replaced on each Checking entry, so Cancel cancels only the most recent check.
        /// </summary>
        private CancellationTokenSource _checkCancelation;

        /// <summary>
        /// Created on first access, and RefreshState then draws the current state into it. The
        /// field is assigned first, so RefreshState's own use of this property does not recurse.
        /// </summary>
        private BasicOuterView BasicOuterView
        {
            get
            {
                if (_basicOuterView == null)
                {
                    _basicOuterView = new BasicOuterView(new Label() { IsHitTestVisible = false });
                    RefreshState();
                }
                return _basicOuterView;
            }
        }

        /// <summary>
        /// Created lazily with its progress mapped to the 20–99% span of the shared bar; Init
        /// clears it so each check starts fresh.
        /// </summary>
        private DuplicateFinderAlgorithms DuplicateFinderAlgorithms
        {
            get
            {
                if (_duplicateFinderAlgorithm == null)
                {
                    _duplicateFinderAlgorithm = new DuplicateFinderAlgorithms();
                    _duplicateFinderAlgorithm.SetProgressTarget(new DuplicateFinderAlgorithms.Delegate_SetProgress((v, t) =>
                    {
                        return SetProgress(0.2, 0.79, v, t);
                    }));
                }
                return _duplicateFinderAlgorithm;
            }
        }

        /// <summary>
        /// Created lazily with its progress mapped to the first 20% of the shared bar.
        /// </summary>
        private FileListCreatorNotMft FileListCreator
        {
            get
            {
                if (_fileListCreator == null)
                {
                    _fileListCreator = new FileListCreatorNotMft();
                    _fileListCreator.SetProgressTarget(new FileListCreatorNotMft.Delegate_SetProgress((v, t) =>
                    {
                        return SetProgress(0, 0.2, v, t);
                    }));
                }
                return _fileListCreator;
            }
        }

        public bool Canceled { get; private set; }
        /// <summary>
        /// Sets Canceled for the running loops and cancels the check token. From every state except
        /// Cleaning it returns to Init at once.
        /// </summary>
        public void Cancel()
        {
            Canceled = true;
            _checkCancelation?.Cancel();
            switch (State)
            {
                case DuplicateFinderState.Init:
                case DuplicateFinderState.Checking:
                case DuplicateFinderState.ResultView:
                case DuplicateFinderState.Done:
                    State = DuplicateFinderState.Init;
                    break;
                case DuplicateFinderState.Cleaning:
                    //The cleaning task goes back to the rebuilt result list itself
                    break;

                default:
                    break;
            }
        }

        public Control CurrentUI => BasicOuterView;
        public void SetFolder(string folder) => Folder = folder;
        public void Dispatched_Next() => BasicOuterView.Dispatched_Next();
        public void Dispatched_Back() => BasicOuterView.Dispatched_Back();

        /// <summary>
        /// In ResultView this is true when at least one element of any group is selected, including
        /// an original, and false when none are. In every other state it is true, and the result is
        /// cached in _IsNextPossible.
        /// </summary>
        public bool IsNextPossible()
        {
            if (State == DuplicateFinderState.ResultView)
            {
                int selectedCount = 0;
                foreach (var item in DuplicateFinderAlgorithms.Duplicates)
                {
                    selectedCount += item.Elements.Count(m => m.IsSelected == true);
                    if (selectedCount > 0) _IsNextPossible = true;
                }

                if (selectedCount == 0) _IsNextPossible = false;
            }
            else
            {
                _IsNextPossible = true;
            }

            return _IsNextPossible;
        }
        public void RefreshIsNextPossible()
        {
            // The left operand reads the cached value before IsNextPossible overwrites it, so the
            // comparison sees both the old and the new answer.
            if (_IsNextPossible != IsNextPossible())
            {
                IsNextPossibleChanged?.Invoke();
            }
        }

        /// <summary>
        /// Moving forward from Cleaning goes to Init. From ResultView the user must first confirm
        /// deleting the selected count, and every other state moves to the next enum value.
        /// </summary>
        public void Next()
        {
            if (State == DuplicateFinderState.Cleaning)
            {
                State = DuplicateFinderState.Init;
            }
            else if (State == DuplicateFinderState.ResultView)
            {
                int selectedCount = 0;
                foreach (var item in DuplicateFinderAlgorithms.Duplicates)
                {
                    selectedCount += item.Elements.Count(m => m.IsSelected == true);
                }

                // Only an OK answer advances to Cleaning; any other answer leaves the result list
                // in place.
                if (LorvoTia.Core.MessageBox.WorkingThreadShowConfirmation(string.Format(Resources.Confirmation, selectedCount.ToString()), Resources.SmartToolName) == System.Windows.MessageBoxResult.OK)
                {
                    State = State + 1;
                }
            }
            else
            {
                State = State + 1;
            }
        }
        public void Restart() => State = DuplicateFinderState.Init;
        /// <summary>
        /// Steps to the previous enum value, relying on the declaration order of
        /// DuplicateFinderState.
        /// </summary>
        public void Back() => State = State - 1;
    }
}
