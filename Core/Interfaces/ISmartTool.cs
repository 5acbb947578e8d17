/*
 * Declares what a tool object exposes: identifying text, a warning flag, a state text, an optional
 * WPF control with an availability flag, and a pro flag. It also declares a StateChange event
 * whose arguments carry only the new state text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorvoTia.Core.Interfaces
{
    public interface ISmartTool
    {
        #region Events
        public class SmartToolStateChangeEventArgs : EventArgs
        {
            public string StateText { get; set; }
        }
        public delegate void SmartToolStateChangeEventHandler(object sender, ISmartTool.SmartToolStateChangeEventArgs e);
        #endregion Events

        #region Properties
        string Id { get; }
        string Name { get; }
        string Description { get; }
        bool WarnState { get; }
        string StateText { get; }
        bool CtrlAvailable { get; } // false if something prevent proper functionality
        Control Ctrl { get; } // sub-controls for advanced settings
        bool IsPro { get; }
        #endregion Properties

        #region Events
        event SmartToolStateChangeEventHandler StateChange;
        #endregion Events
    }
}
