using System;
using System.Windows;
using System.Windows.Controls;

namespace LorvoTia.Core.Interfaces
{
    /* for smart check */
    /// <summary>
    /// Interface, add when you create new SmartCheck
    /// </summary>
    public interface ISmartCheck
    {
        #region Events
        /// <summary>
        /// Carries the previous and the new state together with the result at that moment.
        /// </summary>
        public class SmartCheckStateChangeEventArgs : EventArgs
        {
            public ISmartCheck.eSmartCheckState OldState { get; set; }
            public ISmartCheck.eSmartCheckState State { get; set; }
            public ISmartCheck.eResultState ResultState { get; set; }
        }
        public class SmartCheckProgressChangeEventArgs : EventArgs
        {
            public double Progress { get; set; } // 0 .. 100, otherwise unknown
            public string Text { get; set; } // override the Text established by the State
            public ISmartCheck.eSmartCheckState CurrentState { get; set; }
        }
        /// <summary>
        /// Handler signatures for the two ISmartCheck events; sender is the raising object.
        /// </summary>
        public delegate void SmartCheckStateChangeEventHandler(object sender, ISmartCheck.SmartCheckStateChangeEventArgs e);
        public delegate void SmartCheckProgressChangeEventHandler(object sender, ISmartCheck.SmartCheckProgressChangeEventArgs e);
        #endregion Events

        #region Properties
        /// <summary>
        /// Unkown is 0, so an unset eResultState reads as Unkown.
        /// </summary>
        public enum eResultState
        {
            Unkown = 0,
            Good = 1,
            Bad = 2
        };

        /// <summary>
        /// Only Unkown is numbered explicitly; the rest follow as 1 to 8 in declared order, so
        /// reordering changes their values.
        /// </summary>
        public enum eSmartCheckState
        {
            Unkown =0,
            Checking,
            Solving,
            Canceling,
            CheckCanceled,
            SolveCanceled,
            Error,
            Checked,
            Solved
        }
        #endregion

        #region Properties
        string Id { get; }
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        string IconResourcePath { get; } // Path to icon resource
        string BtnCaption { get; } // Button caption (e.g. Showing Results for current report)
        string Result { get; } // Text description of result the result (e.g. "system error found", "no system issues found")
        ISmartCheck.eResultState ResultState { get; }
        ISmartCheck.eSmartCheckState State { get; }
        Control DetailCtrl { get; } // sub-controls for advanced infos
        bool DetailsAvailable { get; } // true if there are something to investigate
        bool ReCheckIsPossible { get; } // true if user can launch a check
        bool AutoSolveIsPossible { get; } // true if there is a AutoSolve option
        bool ActionAvailable { get; } // e.g. NoRZone is On/Off
        #endregion Properties

        #region Methods
        /// <summary>
        /// Start check in background. 
        /// </summary>
        /// <returns>Return with false if SmartCheck is busy</returns>
        bool StartAction();
        #endregion Methods

        #region Events

        /// <summary>
        /// Raised when State changes; the args hold the old and new state plus ResultState.
        /// </summary>
        event SmartCheckStateChangeEventHandler StateChange;
        /// <summary>
        /// Event occurs during progressing check
        /// </summary>
        event SmartCheckProgressChangeEventHandler ProgressChange;
        #endregion Events
    }
}
