/*
 * Runs an on/off mode whose real state is read by CheckState and changed by Switch, both on
 * background tasks. The constructor starts a first CheckState, so it can run before the derived
 * constructor body has set its fields. StartSwitch shows Changing while Switch runs and then the
 * state Switch returns. Both paths share actionTask and wait for the previous task before starting
 * a new one.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using static LorvoTia.Core.Interfaces.ISmartMode;

namespace LorvoTia.Core.Interfaces
{
    public abstract class SmartModeBase : ISmartMode
    {
        #region vars and getter/setter

        public string Id { get; protected set; }
        public string Name { get; protected set; }
        public string DisplayName
        {
            get
            {
                // Same spacing rule as in SmartCheckBase: one space before the last inner capital,
                // so "NightMode" becomes "Night Mode".
                for (int i = (Name.Length - 1); i > 0; i--)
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

        public Control ConfigCtrl { get { if(InternalConfigCtrl == null) { InternalConfigCtrl = CreateNewConfigCtrl(); } return InternalConfigCtrl; } }
        private Control InternalConfigCtrl { get; set; } = null;
        protected abstract Control CreateNewConfigCtrl();
        public virtual Control CreateCustomSwitch() { return null; } // Optional feature

        public eSmartModeState State { get; protected set; } = eSmartModeState.Unknown;
        public bool CtrlAvailable { get; set; } = true;

        private Task actionTask = null;
        #endregion

        #region ctor
        public SmartModeBase() : base()
        {
            BeginCheckAsync();
        }
        #endregion

        #region Props
        public Boolean IsFree { get; set; } = false;
        public virtual bool[] PremiumSteps
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region event async check for state
        // Event to notify of state change
        public event SmartModeStateChangeEventHandler StateChange;
        /// <summary>
        /// Protected so derived modes can re-read their real state; it first waits for any running
        /// check or switch to finish.
        /// </summary>
        protected bool BeginCheckAsync()
        {
            if (actionTask != null)
            {
                actionTask.Wait();
            }
            actionTask = Task.Factory.StartNew(() =>
            {
                RunCheck();
            });
            return (actionTask != null);
        }

        protected abstract eSmartModeState CheckState();
        private void RunCheck()
        {
            eSmartModeState NewState = CheckState();
            var EventArgs = new ISmartMode.SmartModeStateChangeEventArgs();
            EventArgs.OldState = State;
            State = NewState;
            EventArgs.State = NewState;

            // Null-safe because this check also starts from the constructor, possibly before any
            // handler is attached; State still holds the result.
            StateChange?.Invoke(this, EventArgs);
        }
        #endregion

        #region event switch between states
        public bool StartSwitch()
        {
            if (actionTask != null)
            {
                actionTask.Wait();
            }
            actionTask = Task.Factory.StartNew(() =>
            {
                RunSwitch();
            });
            return (actionTask != null);
        }

        abstract protected eSmartModeState Switch();
        private void RunSwitch()
        {
            // The direction is taken from the state before switching: On counts as turning off,
            // and any other state counts as turning on.
            if (State == eSmartModeState.On)
            {
                UATracker.Instance?.Track_SM_Off(Id);
            }
            else
            {
                UATracker.Instance?.Track_SM_On(Id);
            }
            var EventArgs = new ISmartMode.SmartModeStateChangeEventArgs();
            EventArgs.OldState = State;
            State = eSmartModeState.Changing;
            EventArgs.State = State;
            // Unlike RunCheck, this invokes StateChange directly, so a handler must be attached
            // before StartSwitch.
            StateChange.Invoke(this, EventArgs);

            eSmartModeState NewState;
            try
            {
                NewState = Switch();
            }
            catch (Exception Exc)
            {
                // e.g. the host program is missing: the state falls back to what really runs
                Logger.Instance.Exception(Exc, "RunSwitch " + Id);
                NewState = CheckState();
            }
            // OldState here is Changing, since State was set to it above.
            EventArgs = new ISmartMode.SmartModeStateChangeEventArgs();
            EventArgs.OldState = State;
            State = NewState;
            EventArgs.State = NewState;
           
            StateChange.Invoke(this, EventArgs);
        }
        #endregion
    }
}
