using System;
using System.Windows;
using System.Windows.Controls;

namespace LorvoTia.Core.Interfaces
{
    using LorvoTia.Core.Interfaces;

    /* for smart mode */
    /// <summary>
    /// Interface, add when you create new SmartMode
    /// </summary>
    public interface ISmartMode
    {
        #region Events
        /// <summary>
        /// Carries the state before and after a change.
        /// </summary>
        public class SmartModeStateChangeEventArgs : EventArgs
        {
            public ISmartMode.eSmartModeState OldState { get; set; }
            public ISmartMode.eSmartModeState State { get; set; }
        }
        public delegate void SmartModeStateChangeEventHandler(object sender, ISmartMode.SmartModeStateChangeEventArgs e);
        #endregion Events

        #region Properties
        /// <summary>
        /// On is 0, so an unset eSmartModeState reads as On, not Unknown.
        /// </summary>
        public enum eSmartModeState
        {
            On = 0,
            Off = 1,
            Changing = 2,
            Unknown = 3
        };
        #endregion

        #region Properties
        string Id { get; }
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        bool IsFree { get; } // true: featured in free version, false: only in PRO version
        ISmartMode.eSmartModeState State { get; }
        /// <summary>
        /// Read separately from State; a mode can report a state while its control is unavailable.
        /// </summary>
        bool CtrlAvailable { get; } // false if something prevent proper functionality
        Control ConfigCtrl { get; } // sub-controls for advanced settings
        #endregion Properties

        #region Methods
        /// <summary>
        /// Start switching in background. 
        /// </summary>
        /// <returns>Return with false if SmartMode is busy</returns>
        bool StartSwitch();
        #endregion Methods

        #region Events

        /// <summary>
        /// Event occurs when state were changed.
        /// </summary>
        event SmartModeStateChangeEventHandler StateChange;
        #endregion Events
    }
}
