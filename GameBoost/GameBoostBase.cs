/*
 * Turns game boost on and off by starting or stopping a separate hidden host process. The mode
 * counts as on whenever any process with the host's name is running. Switch first refreshes State
 * through CheckState, then either launches the host with the active categories as arguments or
 * signals the host to exit. The configuration view is built from the same category list, so
 * toggles made there feed the next launch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;

namespace GameBoost
{
    public class GameBoostBase : SmartModeBase
    {
        private static readonly string HostExeName = "GameBoostHost.exe";
        private static readonly string HostExeKillEvent = "GameBoostHost.exe_KILLMENOW";

        /// <summary>
        /// Shared by the config view and the launch arguments, so UI toggles and host arguments
        /// read the same items.
        /// </summary>
        private readonly List<GameBoostCategory> _Categories = GameBoostCategory.Offered();

        public GameBoostBase():base()
        {
            Id = "GameBoostBase";
            Name = Properties.Resources.SmartModeName;
            Description = Properties.Resources.SmartModeDescription;
        }

        override protected ISmartMode.eSmartModeState CheckState()
        {
            // Processes are matched by name without extension, so "GameBoostHost" here, regardless
            // of who started them.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(HostExeName)).Length!=0)
            {
                State=ISmartMode.eSmartModeState.On;
            }
            else
            {
                State=ISmartMode.eSmartModeState.Off;
            }
            return State;
        }

        override protected Control CreateNewConfigCtrl()
        {
            return new Controls.BasicOuterView(new Controls.DetailCtrl(_Categories));
        }

        override protected ISmartMode.eSmartModeState Switch()
        {
            // Refreshes State from the running processes, so the branch below follows reality
            // rather than the last stored value.
            CheckState();
            if (State==ISmartMode.eSmartModeState.Off)
            {
                ProcessStartInfo prsStartInfo = new ProcessStartInfo();
                prsStartInfo.FileName = System.IO.Path.Combine(Globals.WorkingDirectory, HostExeName);
                prsStartInfo.WorkingDirectory=Globals.WorkingDirectory;
                // Only categories whose IsActive is true at this moment are passed on, for example
                // "services power ".
                prsStartInfo.Arguments = GameBoostCategory.HostArguments(_Categories);
                prsStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process.Start(prsStartInfo);
                State=ISmartMode.eSmartModeState.On;
                MessageBox.WorkingThreadShowInformation(Properties.Resources.GameBoostRunning + "\n\n" + Properties.Resources.String1, "");
            }
            else
            {
                Process[] hostProcesses =Process.GetProcessesByName(Path.GetFileNameWithoutExtension(HostExeName));
                if (hostProcesses.Length != 0)
                {
                    using EventWaitHandle ev = new EventWaitHandle(false, EventResetMode.ManualReset, HostExeKillEvent);
                    // The host is expected to watch this named event and exit on its own when it
                    // is set.
                    ev.Set();
                    int i = 0;
                    // Only the first matching process is waited on. Each pass sleeps 500 ms, and
                    // on the eleventh pass (i = 11) the process is killed, so it gets about 5.5
                    // seconds to exit.
                    while (!hostProcesses[0].HasExited)
                    {
                        Thread.Sleep(500);
                        i++;
                        if (i>10)
                        {
                            hostProcesses[0].Kill();
                            break;
                        }
                    }
                    // A manual-reset event stays signalled until reset, so this keeps a later host
                    // from seeing a leftover kill signal while any handle to the event is still
                    // open.
                    ev.Reset();
                }
                State=ISmartMode.eSmartModeState.Off;
            }
            return State;
        }
    }
}
