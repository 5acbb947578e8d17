/*
 * Runs as a console host that turns on the optimizations named on the command line, keeps them on
 * until a named event is signaled or the console sends a control event, and then turns them back
 * off. Main parses the arguments into static flags, calls Boost(true) once, and polls the kill
 * event every 500 ms. While waiting, it moves High priority to whichever process owns the
 * foreground window if prioritizing is on. Both the kill event and console events end in Handler,
 * which calls Boost(false) and exits the process. The optimizer cores and the saved Game Mode and
 * priority values are static state, so the same instance and value captured when boosting are used
 * to restore.
 */
using PowerSaver;
using StartUpBooster;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using WindowsServicesOptimizer;

namespace InstantBoostHost
{
    class Program
    {
        /// <summary>
        /// Set only by Handler just before it exits; the second loop in Main spins until it is
        /// true.
        /// </summary>
        private static bool exitSystem = false;
        // one program, two names: InstantBoostHost.exe and GameBoostHost.exe
        private static readonly string HostExeKillEvent = Path.GetFileName(Environment.ProcessPath) + "_KILLMENOW";

        #region Services Init
        /// <summary>
        /// Each flag is set by ParseArguments from a matching word and selects one category in
        /// Boost; all start false, so with no arguments Boost does nothing.
        /// </summary>
        internal static bool services = false;
        internal static bool startup = false;
        internal static bool power = false;
        internal static bool gamemode = false;
        internal static bool prioritize = false;
        #endregion

        #region Core objects
        /// <summary>
        /// Each core is created on the first Boost call whose flag is set and then kept, so
        /// Boost(false) runs on the same instance that ran Boost(true).
        /// </summary>
        private static WindowsServiceOptimizerCore wsoc = null;
        private static StartUpBoosterCore sbc = null;
        private static PowerSaverCore psc = null;
        #endregion

        #region Unmanaged
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable for the
        /// life of the process.
        /// </summary>
        private static EventHandler _handler;

        [DllImport("Kernel32")]
        private static extern Boolean SetConsoleCtrlHandler(EventHandler handler, Boolean add);

        // A delegate type to be used as the handler routine
        // for SetConsoleCtrlHandler.
        private delegate Boolean EventHandler(CtrlType sig);

        // An enumerated type for the control messages
        // sent to the handler routine.
        enum CtrlType
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }


        /// <summary>
        /// Restores every selected category and exits. On a shutdown event, services and startup
        /// are not restored and no priority is given back, while power and Game Mode still are.
        /// </summary>
        private static Boolean Handler(CtrlType sig)
        {
            lock (prioritizeLock) // held until the exit, so the main loop prioritizes nothing after the priority is given back
            {
                Boost(false, sig == CtrlType.CTRL_SHUTDOWN_EVENT);
                exitSystem = true;
                Environment.Exit(-1);
                return true;
            }
        }
        #endregion 

        static void Main(string[] args)
        {
            #region Unmanaged
            // Set the Ctrl Handler.
            _handler += new EventHandler(Handler);
            SetConsoleCtrlHandler(_handler, true);
            #endregion 

            ParseArguments(args);

            Boost(true);
            // Another process stops this host by signaling this name. Because the event is
            // manual-reset, it stays signaled once set.
            EventWaitHandle wtObject = new EventWaitHandle(false, EventResetMode.ManualReset, HostExeKillEvent);
            // Polls every 500 ms instead of blocking, so the foreground window is rechecked while
            // boosting.
            while (!wtObject.WaitOne(500))
            {
                if (prioritize)
                {
                    lock (prioritizeLock) Prioritize(true);
                }
            }

            // Reached once the kill event is set. The event is still signaled, so the first
            // WaitOne returns at once and Handler is called with a close event.
            while (!exitSystem)
            {
                if (wtObject != null)
                    if (wtObject.WaitOne(500))
                    {
                        wtObject = null;
                        Handler(CtrlType.CTRL_CLOSE_EVENT);
                    }
            }
        }

        /// <summary>
        /// Compares each argument case-insensitively with the five category words. Unknown words
        /// are ignored and repeats set the same flag again; flags are never cleared.
        /// </summary>
        internal static void ParseArguments(string[] args)
        {
            foreach (var item in args)
            {
                if (item.Equals("services", StringComparison.OrdinalIgnoreCase))
                {
                    services = true;
                }
                else if (item.Equals("startup", StringComparison.OrdinalIgnoreCase))
                {
                    startup = true;
                }
                else if (item.Equals("power", StringComparison.OrdinalIgnoreCase))
                {
                    power = true;
                }
                else if (item.Equals("gamemode", StringComparison.OrdinalIgnoreCase))
                {
                    gamemode = true;
                }
                else if (item.Equals("prioritize", StringComparison.OrdinalIgnoreCase))
                {
                    prioritize = true;
                }
            }
        }

        /// <summary>
        /// Each category has its own try block, so a failure in one does not skip the others.
        /// Prioritize is handled here only when turning off, because Main applies it while waiting.
        /// </summary>
        public static void Boost(bool active, bool isShutDown = false)
        {
            try
            {
                if (services && !isShutDown)
                {
                    if (wsoc == null)
                    {
                        wsoc = new WindowsServiceOptimizerCore();
                    }
                    wsoc?.Boost(active);
                }
            }
            catch (Exception) { }

            try
            {
                if (startup && !isShutDown)
                {
                    if (sbc == null)
                    {
                        sbc = new StartUpBoosterCore();
                    }
                    sbc?.Boost(active);
                }
            }
            catch (Exception) { }

            try
            {
                if (power)
                {
                    if (psc == null)
                    {
                        psc = new PowerSaverCore();
                    }
                    psc?.Boost(active);
                }
            }
            catch (Exception) { }

            try
            {
                if (gamemode)
                {
                    GameMode(active);
                }
            }
            catch (Exception) { }

            try
            {
                if (prioritize && !active && !isShutDown)
                {
                    Prioritize(false);
                }
            }
            catch (Exception) { }
        }

        #region GameBoost categories
        private static readonly string GameBarKey = @"HKEY_CURRENT_USER\Software\Microsoft\GameBar";
        private static object gameModeBefore = null;

        /// <summary>
        /// Windows Game Mode on while boosting, as it was before afterwards
        /// </summary>
        private static void GameMode(bool active)
        {
            if (active)
            {
                // A missing key or value yields null, which is saved as -1 so the restore deletes
                // the value instead of writing one. Example: a stored 0 is saved as 0 and written
                // back as 0.
                gameModeBefore = Registry.GetValue(GameBarKey, "AutoGameModeEnabled", null) ?? -1;
                Registry.SetValue(GameBarKey, "AutoGameModeEnabled", 1, RegistryValueKind.DWord);
            }
            else if (gameModeBefore != null)
            {
                if (gameModeBefore.Equals(-1))
                {
                    Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\GameBar", true)?.DeleteValue("AutoGameModeEnabled", false);
                }
                else
                {
                    Registry.SetValue(GameBarKey, "AutoGameModeEnabled", gameModeBefore, RegistryValueKind.DWord);
                }
                // Cleared so a later restore without a new activation does nothing.
                gameModeBefore = null;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        private static Process prioritized = null;
        private static ProcessPriorityClass priorityBefore;
        private static readonly object prioritizeLock = new object(); // the console handler runs on a thread of its own

        /// <summary>
        /// while boosting, the program in the foreground runs with high priority; the one before gets its priority back
        /// </summary>
        private static void Prioritize(bool active)
        {
            uint processId = 0;
            if (active)
            {
                GetWindowThreadProcessId(GetForegroundWindow(), out processId);
                // Returns early when no foreground process is found or that process already holds
                // the boost, so the 500 ms poll leaves it alone.
                if (processId == 0 || (prioritized != null && prioritized.Id == processId))
                {
                    return;
                }
            }

            try
            {
                // Gives the previously boosted process its saved priority back, unless it has
                // exited; errors are ignored.
                if (prioritized != null && !prioritized.HasExited)
                {
                    prioritized.PriorityClass = priorityBefore;
                }
            }
            catch (Exception) { }
            prioritized = null;

            if (active)
            {
                try
                {
                    // Example: when the foreground moves from A (Normal) to B (BelowNormal), A
                    // goes back to Normal, B becomes High, and BelowNormal is saved. If B can't be
                    // opened or changed, prioritized stays null and the next poll tries again.
                    Process foreground = Process.GetProcessById((int)processId);
                    priorityBefore = foreground.PriorityClass;
                    foreground.PriorityClass = ProcessPriorityClass.High;
                    prioritized = foreground;
                }
                catch (Exception) { }
            }
        }
        #endregion
    }
}
