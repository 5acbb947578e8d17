using PowerSaver;
using StartUpBooster;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using WindowsServicesOptimizer;

namespace InstantBoostHost
{
    class Program
    {
        private static bool exitSystem = false;
        private static readonly string HostExeKillEvent = "InstantBoostHost.exe_KILLMENOW";

        #region Services Init
        private static bool services = false;
        private static bool startup = false;
        private static bool power = false;
        #endregion

        #region Core objects
        private static WindowsServiceOptimizerCore wsoc = null;
        private static StartUpBoosterCore sbc = null;
        private static PowerSaverCore psc = null;
        #endregion

        #region Unmanaged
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


        private static Boolean Handler(CtrlType sig)
        {
            Boost(false, sig == CtrlType.CTRL_SHUTDOWN_EVENT);
            exitSystem = true;
            Environment.Exit(-1);
            return true;
        }
        #endregion 

        static void Main(string[] args)
        {
            #region Unmanaged
            // Set the Ctrl Handler.
            _handler += new EventHandler(Handler);
            SetConsoleCtrlHandler(_handler, true);
            #endregion 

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
            }

            Boost(true);
            EventWaitHandle wtObject = new EventWaitHandle(false, EventResetMode.ManualReset, HostExeKillEvent);
            wtObject.WaitOne();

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
        }

        
    }
}
