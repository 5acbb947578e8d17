/*
 * Runs a check in two steps, diagnosing with Check and repairing with Solve, both driven by one
 * button: StartAction reads State and either starts a check, starts a solve, or cancels the
 * running action. Each action runs on a background task through RunCheck or RunSolve, which move
 * State through Checking or Solving to a final state. They raise StateChange at every step and
 * report progress 0 and 1 around the derived method. Cancel only marks State as Canceling; the
 * action sees that after its derived method returns. StateChange is invoked without a null check,
 * so a handler must be attached before StartAction.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using static LorvoTia.Core.Interfaces.ISmartCheck;

namespace LorvoTia.Core.Interfaces
{
    public abstract class SmartCheckBase : ISmartCheck
    {
        #region vars and getter/setter

        public string Id { get; protected set; }
        public string Name { get; protected set; }
        public string DisplayName
        {
            get
            {
                // Inserts one space before the last capital letter after the first character:
                // "DiskCleanup" gives "Disk Cleanup", but "SmartDiskCleanup" gives "SmartDisk
                // Cleanup". A name with no such capital is returned unchanged.
                for (int i=(Name.Length - 1); i > 0; i--)
                {
                    if (Char.IsUpper(Name[i]))
                    {
                        return Name.Substring(0, i) + " " + Name.Substring(i, Name.Length - i);
                    }
                }
                return Name;
            }
        }
        public string Description { get; protected set; }
        public string IconResourcePath { get; protected set; }
        protected abstract string BtnCheckCaption { get; }
        protected abstract string BtnSolveCaption { get; }
        protected abstract string BtnCancelCaption { get; }
        protected abstract string BtnDetailsCaption { get; }
        public string BtnCaption 
        { 
            get
            {
                // Maps State to the button's caption in step with StartAction. A finished check or
                // a cancelled solve offers Solve, a running action offers Cancel, and other states
                // offer Check, except a Solved state that cannot be rechecked, which offers
                // Details.
                if ((State == eSmartCheckState.Checked) || (State == eSmartCheckState.SolveCanceled))
                {
                    return BtnSolveCaption;
                }
                if ((State == eSmartCheckState.Checking) || (State == eSmartCheckState.Solving) || (State == eSmartCheckState.Canceling))
                {
                    return BtnCancelCaption;
                }
                if ( (State == eSmartCheckState.Solved) && (!ReCheckIsPossible))
                {
                    return BtnDetailsCaption;
                }
                return BtnCheckCaption;
            }
        }
        protected abstract string CurrentResultText { get; set; }
        public string Result { get { return CurrentResultText; } }

        public eResultState ResultState { get; protected set; } = eResultState.Unkown;
        public bool ReCheckIsPossible { get; protected set; } = false;
        public bool DetailsAvailable { get; protected set; } = true;
        public bool AutoSolveIsPossible { get; protected set; } = true;

        /// <summary>
        /// Created on first access and then reused; as long as CreateNewDetailCtrl returns null, it
        /// is called again on every access.
        /// </summary>
        public Control DetailCtrl { get { if (InternalDetailCtrl == null) { InternalDetailCtrl = CreateNewDetailCtrl(); } return InternalDetailCtrl; } }
        private Control InternalDetailCtrl { get; set; } = null;
        virtual protected Control CreateNewDetailCtrl() { return null; }


        /// <summary>
        /// Holds the last started check or solve. Each Begin method waits for it before starting
        /// the next one, so actions started from one thread do not overlap.
        /// </summary>
        Task actionTask = null;
        #endregion

        #region event async state

        public event SmartCheckStateChangeEventHandler StateChange;

        public event SmartCheckProgressChangeEventHandler ProgressChange;
        public eSmartCheckState State { get { return _state; } protected set { lock (stateLock) _state = value; } }
        private eSmartCheckState _state = eSmartCheckState.Unkown;
        private readonly object stateLock = new object(); // the action sets its final state while Cancel may set Canceling
        #endregion
        #region Props
        public bool ActionAvailable { get { return  (this.State != eSmartCheckState.Canceling); } }
        #endregion

        #region Check functions
        private bool BeginCheckAsync()
        {
            if (actionTask != null)
            {
                // Blocks the calling thread until the previous action has finished.
                actionTask.Wait();
            }
            actionTask = Task.Factory.StartNew(() =>
            {
                RunCheck();
            });
            return actionTask != null;
        }
        protected abstract eResultState Check();
        /// <summary>
        /// This function has to call at least one time when state changes.
        /// If check returns, state must be: CheckCanceled, Error, Checked
        /// </summary>
        protected void RefreshState()
        {
            // Reports the current state again without a transition, so OldState and State are
            // equal and handlers can refresh ResultState and captions.
            SmartCheckStateChangeEventArgs EventArgs = new SmartCheckStateChangeEventArgs();
            EventArgs.OldState = State;
            EventArgs.State = State;
            EventArgs.ResultState = ResultState;

            StateChange.Invoke(this, EventArgs);
        }
        /// <summary>
        /// Only switches State to Canceling and waits up to one second; Check or Solve keep running
        /// until they return and can read State to stop early. The final CheckCanceled or
        /// SolveCanceled state is set by RunCheck or RunSolve. If the action has already ended, the
        /// call does nothing.
        /// </summary>
        private void Cancel()
        {
            SmartCheckStateChangeEventArgs EventArgs = new SmartCheckStateChangeEventArgs();
            lock (stateLock)
            {
                if (State != eSmartCheckState.Checking && State != eSmartCheckState.Solving) return; // the action has ended meanwhile
                EventArgs.OldState = State;
                EventArgs.ResultState = ResultState;
                State = eSmartCheckState.Canceling;
            }
            EventArgs.State = State;
            StateChange.Invoke(this, EventArgs);
            if (actionTask != null)
            {
                actionTask.Wait(1000); // Let Check finish itself
            }
        }
        protected void SetProgress(double Value)
        {
            var EventArgs = new SmartCheckProgressChangeEventArgs();
            EventArgs.Progress = Value;
            ProgressChange?.Invoke(this, EventArgs);
        }
        /// <summary>
        /// Raises StateChange for the move into Checking and runs Check. It then decides the final
        /// state from what State holds now: still Checking means not cancelled, Canceling means
        /// Cancel ran meanwhile, and anything else ends in Error.
        /// </summary>
        private void RunCheck()
        {
            try
            {
                UATracker.Instance?.Track_SC_Check(Id);
                SmartCheckStateChangeEventArgs EventArgs = new SmartCheckStateChangeEventArgs();
                EventArgs.OldState = State;
                State = eSmartCheckState.Checking;
                EventArgs.State = State;
                EventArgs.ResultState = ResultState;
                StateChange.Invoke(this, EventArgs);
                SetProgress(0);

                ResultState = Check();
                SetProgress(1);
                EventArgs.ResultState = ResultState;

                if (State == eSmartCheckState.Checking)  // Cancel was not pressed while check (no rather on state change was pressed)
                {
                    EventArgs.OldState = State;
                    // Only a Bad result leaves something to solve, so it ends in Checked and the
                    // button offers Solve; every other result, Unkown included, ends in Solved.
                    State = ((ResultState == eResultState.Bad) ? eSmartCheckState.Checked : eSmartCheckState.Solved);
                    EventArgs.State = State;

                    StateChange.Invoke(this, EventArgs);
                }
                else if (State == eSmartCheckState.Canceling)  // Cancel was pressed while check
                {
                    EventArgs.OldState = State;
                    State = eSmartCheckState.CheckCanceled;
                    EventArgs.State = State;
                    
                    StateChange.Invoke(this, EventArgs);
                }
                else
                {
                    EventArgs.OldState = State;
                    State = eSmartCheckState.Error;
                    EventArgs.State = State;

                    StateChange.Invoke(this, EventArgs);
                }
            }
            catch (Exception Exc)
            {
                // An exception from Check is logged, progress is set to 1 and State becomes Error.
                Logger.Instance.Error("Error RunCheck " + this.Id);
                Logger.Instance.Exception(Exc, "RunCheck", false, true);
                SetProgress(1);

                SmartCheckStateChangeEventArgs EventArgs = new SmartCheckStateChangeEventArgs();
                EventArgs.OldState = State;
                State = eSmartCheckState.Error;
                EventArgs.State = State;
                StateChange.Invoke(this, EventArgs);
            }
        }
        #endregion

        #region Solve functions
        protected abstract eResultState Solve();
        private bool BeginSolveAsync()
        {
            if (actionTask != null)
            {
                actionTask.Wait();
            }
            actionTask = Task.Factory.StartNew(() =>
            {
                RunSolve();
            });
            return actionTask != null;
        }
        private void RunSolve()
        {
            try
            {
                UATracker.Instance?.Track_SC_Solve(Id);
                SmartCheckStateChangeEventArgs EventArgs = new SmartCheckStateChangeEventArgs();
                EventArgs.OldState = State;
                State = eSmartCheckState.Solving;
                EventArgs.State = State;
                EventArgs.ResultState = ResultState;
                StateChange.Invoke(this, EventArgs);
                SetProgress(0);

                // The result of Solve is stored as ResultState but does not decide the final
                // state: a solve that is not cancelled always ends in Solved.
                ResultState = Solve();
                SetProgress(1);
                EventArgs.ResultState = ResultState;

                if (State == eSmartCheckState.Solving)  // Cancel was not pressed while check (no rather on state change was pressed)
                {
                    EventArgs.OldState = State;
                    State = eSmartCheckState.Solved;
                    EventArgs.State = State;

                    StateChange.Invoke(this, EventArgs);

                    // Runs only after an uncancelled solve, once handlers have already seen
                    // Solved.
                    Firework.Fire(true);
                }
                else if (State == eSmartCheckState.Canceling)  // Cancel was pressed while check
                {
                    EventArgs.OldState = State;
                    State = eSmartCheckState.SolveCanceled;
                    EventArgs.State = State;

                    StateChange.Invoke(this, EventArgs);
                }
                else
                {
                    EventArgs.OldState = State;
                    State = eSmartCheckState.Error;
                    EventArgs.State = State;

                    StateChange.Invoke(this, EventArgs);
                }
            }
            catch (Exception Exc)
            {
                Logger.Instance.Error("Error RunSolve" + this.Id);
                Logger.Instance.Exception(Exc, "RunSolve", false, true);
                SetProgress(1);
                SmartCheckStateChangeEventArgs EventArgs = new SmartCheckStateChangeEventArgs();
                EventArgs.OldState = State;
                State = eSmartCheckState.Error;
                EventArgs.State = State;

                StateChange.Invoke(this, EventArgs);
            }
        }

        /// <summary>
        /// Returns whether the click was accepted, not whether the action succeeded. While
        /// Canceling, the click is refused with false, so a second cancel or a new action cannot
        /// start until the running one has ended.
        /// </summary>
        public bool StartAction()
        {
            switch (State )
            {
                case eSmartCheckState.Unkown:
                case eSmartCheckState.CheckCanceled:
                case eSmartCheckState.Error:
                case eSmartCheckState.Solved:
                    BeginCheckAsync();
                    return true;
                case eSmartCheckState.Checking:
                case eSmartCheckState.Solving:
                    Cancel();
                    return true;
                case eSmartCheckState.Canceling:
                    return false;
                case eSmartCheckState.SolveCanceled:
                case eSmartCheckState.Checked:
                    BeginSolveAsync();
                    return true;           
                default:
                    return false;
            }
        }
        #endregion
    }
}
