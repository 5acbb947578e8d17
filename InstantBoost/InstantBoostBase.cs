/*
 * Runs a smart mode that starts or stops a separate host process. State is derived from whether
 * any process with the host's name exists, so it reflects a host started or ended elsewhere.
 * Switching on launches the host hidden and passes the enabled categories as arguments. Switching
 * off sets a named event, waits for the first matching process to exit, and kills it if it
 * outlasts the wait. The config control shares the category list used to build the arguments, so
 * toggles made there apply to the next start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Controls;

using InstantBoost.Controls;
using InstantBoost.Interfaces;

using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;

namespace InstantBoost
{
    public class InstantBoostBase : SmartModeBase
    {
        private static readonly string HostExeName       = "InstantBoostHost.exe";
        /// <summary>
        /// Name of the system-wide event that is set on deactivation; the exe name plus a fixed
        /// suffix.
        /// </summary>
        private static readonly string HostExeKillEvent  = HostExeName + "_KILLMENOW";
        private readonly List<InstantBoostCategory> _Categories = InstantBoostCategory.Offered();

        public InstantBoostBase()
        {
            Id = "InstantBoostBase";
            Name = Properties.Resources.SmartModeName;
            Description = Properties.Resources.SmartModeDescription;
        }

        protected override ISmartMode.eSmartModeState CheckState()
        {
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(HostExeName)).Length > 0)
                State = ISmartMode.eSmartModeState.On;
            else
                State = ISmartMode.eSmartModeState.Off;
            return State;
        }

        protected override Control CreateNewConfigCtrl() => new BasicOuterView(new DetailCtrl(_Categories));

        protected override ISmartMode.eSmartModeState Switch()
        {
            // Refreshes State from the live process list before choosing a direction.
            CheckState();
            if (State == ISmartMode.eSmartModeState.Off)
            {
                // activate
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(Globals.WorkingDirectory, HostExeName);
                startInfo.WorkingDirectory = Globals.WorkingDirectory;
                // Only active categories are passed; with startup turned off this gives "services
                // power ".
                startInfo.Arguments = InstantBoostCategory.HostArguments(_Categories);
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process.Start(startInfo);
                State = ISmartMode.eSmartModeState.On;
                MessageBox.WorkingThreadShowInformation(Properties.Resources.InstantBoostRunning + "\n\n" + Properties.Resources.String1, "");
            }
            else
            {
                // deactivate
                Process[] hostProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(HostExeName));
                if (hostProcesses.Length > 0)
                {
                    using EventWaitHandle killEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, HostExeKillEvent);
                    // The event is manual-reset, so it stays signalled until the Reset below
                    // rather than clearing after one waiter.
                    killEventHandle.Set();
                    int timeout = 0;
                    // Only the first matching process is waited on. The loop polls every 500 ms,
                    // and the 11th poll (about 5.5 s) kills the process.
                    while (!hostProcesses[0].HasExited)
                    {
                        Thread.Sleep(500);
                        if (++timeout > 10)
                        {
                            hostProcesses[0].Kill();
                            break;
                        }
                    }
                    // Clears the signal so the event is not left set while any other handle to it
                    // remains open.
                    killEventHandle.Reset();
                }
                // State becomes Off even when no host process was found.
                State = ISmartMode.eSmartModeState.Off;
            }
            return State;
        }
    }
}
