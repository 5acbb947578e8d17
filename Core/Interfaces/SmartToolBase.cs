/*
 * Runs a tool whose status text is produced by Check on a background task and remembered between
 * runs through AppSettings under the tool's Id. Setting Id starts that check once; until the check
 * finishes, StateText returns the text saved in the previous run. WarnState is persisted the same
 * way under Id plus ".Warn", so a tool with Id "Cleaner" stores the keys "Cleaner" and
 * "Cleaner.Warn".
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using static LorvoTia.Core.Interfaces.ISmartTool;

namespace LorvoTia.Core.Interfaces
{
    public abstract class SmartToolBase : ISmartTool
    {
        #region vars and getter/setter

        private string _id = null;
        /// <summary>
        /// setting the Id (first thing each tool's ctor does) starts the state check, so its result is saved under the Id
        /// </summary>
        public string Id { get { return _id; } protected set { _id = value; if (actionTask == null) { BeginCheckAsync(); } } }
        public string Name { get; protected set; } = null;

        public string Description { get; protected set; } = null;

        private bool? InternalWarnState { get; set; } = null;
        public bool WarnState 
        {
            get 
            {
                try
                {
                    if (!InternalWarnState.HasValue)
                    {
                        // Read once from the settings; Boolean.Parse accepts the "True" or "False"
                        // text the setter stores. An unparseable value is logged and reported as
                        // false without being cached.
                        InternalWarnState = Boolean.Parse(AppSettings.GetSetting(Id + ".Warn", "false"));
                    }
                    return InternalWarnState.Value;
                }
                catch (Exception Exc)
                {
                    Logger.Instance.Exception(Exc, "WarnState");
                    return false;
                }
            }
            protected set
            {
                // Writes to the settings file only when the value differs from the cached one; a
                // state never read or set counts as different.
                if (value != InternalWarnState)
                {
                    InternalWarnState = value;
                    AppSettings.SetSetting(Id + ".Warn", InternalWarnState.ToString());
                }
            }
        }

        private string InternalStateText { get; set; } = null;
        public string StateText 
        { 
            get 
            {
                try
                {
                    if (InternalStateText == null)
                    {
                        InternalStateText = AppSettings.GetSetting(Id, "");
                    }
                    return InternalStateText;
                }
                catch (Exception Exc)
                {
                    Logger.Instance.Exception(Exc,"StateText");
                    return "";
                }
            }
            protected set
            {
                // Raises StateChange and saves the text under Id; with a null or empty Id, the
                // text changes only in memory.
                InternalStateText = value;
                if (StateChange != null)
                {
                    var EventArgs = new ISmartTool.SmartToolStateChangeEventArgs();
                    EventArgs.StateText = value;
                    StateChange?.Invoke(this, EventArgs);
                }
                if (!String.IsNullOrEmpty(Id))
                {
                    AppSettings.SetSetting(Id, value);
                }
            }
        }

        // Control of Tool
        public Control Ctrl { get { if (InternalCtrl == null) { InternalCtrl = CreateNewCtrl(); } return InternalCtrl; } }
        private Control InternalCtrl { get; set; } = null;
        public bool CtrlAvailable { get; protected set; } = true;
        protected abstract Control CreateNewCtrl();

        Task actionTask = null;
        #endregion

        #region ctor
        public SmartToolBase() : base()
        {
        }
        #endregion

        #region Props
        public bool IsPro { get; protected set; } = false;
        #endregion

        #region event async check for state
        // Event to notify of state change
        public event SmartToolStateChangeEventHandler StateChange;

        private bool BeginCheckAsync()
        {
            // Unlike the other base classes, this does not wait for a previous task; the Id
            // setter's check of actionTask makes it run only once.
            actionTask = Task.Factory.StartNew(() =>
            {
                RunCheck();
            });
            return (actionTask != null);
        }

        protected abstract string Check();
        private void RunCheck()
        {

            // The result goes through the StateText setter, so it is both announced and saved.
            StateText = Check();
        }
		#endregion
	}
}
