/*
 * Sends usage events to Google Analytics over the Universal Analytics measurement protocol with
 * HttpClient. One lazily created instance builds a fixed payload prefix once from ids, culture and
 * user agent. Each public Track_ method then starts an async send and keeps its task in
 * _runningTasks. Close must be called last, as it waits for those tasks and then sends the session
 * end. Sending depends on a registry flag read once at construction, and persistent identifiers
 * and one-time markers live in AppSettings.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorvoTia.Core.Helpers
{
    public class UATracker
    {
        private string _UniversalAnalyticsId = @"UA-XXXXXXXX-X";

        private string _Url = @"https://ssl.google-analytics.com/collect";

        private bool _active = true;

        /// <summary>
        /// The instance is built once; if the constructor throws, later reads keep returning null
        /// without another attempt, so callers must check for null.
        /// </summary>
        public static UATracker Instance
        {
            get
            {
                if (!_instanceLoaded)
                {
                    _instanceLoaded = true;
                    try
                    {
                        _instance = new UATracker();
                    }
                    catch (Exception)
                    {
                        _instance = null;
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The getter reads SendUsageStatistics from the 32-bit view of HKEY_LOCAL_MACHINE and
        /// treats a missing key, a missing value, a non-integer value or a read error as off. The
        /// setter writes 1 or 0 and lets access errors propagate. The constructor copies the getter
        /// into _active once, so a later write does not change sending for the existing instance.
        /// </summary>
        public bool IsActive
        {
            get
            {
                try
                {
                    using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Ellemex\Ellemex 10\Shared");
                    if (key != null)
                    {
                        if ((int)key.GetValue("SendUsageStatistics", 0) == 1)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    // no admin    
                }

                return false;
            }
            set
            {
                using var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\Ellemex\Ellemex 10\Shared", true);
                if (key != null)
                {
                    key.SetValue(@"SendUsageStatistics", value ? 1 : 0);
                }
            }
        }

        public void Track_SC_Check(string SmartCheckName)
        {
            StartTracking(TrackEvent("FEATURES", SmartCheckName, "Check", ""));
        }
        public void Track_SC_Solve(string SmartCheckName)
        {
            StartTracking(TrackEvent("FEATURES", SmartCheckName, "Solve", ""));
        }
        public void Track_SC_Details(string SmartCheckName)
        {
            StartTracking(TrackEvent("FEATURES", SmartCheckName, "Details", ""));
        }

        public void Track_SM_On(string SmartModeName)
        {
            StartTracking(TrackEvent("FEATURES", SmartModeName, "SwitchON", ""));
        }
        public void Track_SM_Off(string SmartModeName)
        {
            StartTracking(TrackEvent("FEATURES", SmartModeName, "SwitchOFF", ""));
        }

        /// <summary>
        /// Open is sent right away, and a timer keyed FEATURES+name+Duration is started for
        /// Track_ST_Leave.
        /// </summary>
        public void Track_ST_Open(string SmartToolName)
        {
            StartTracking(TrackEvent("FEATURES", SmartToolName, "Open", ""));
            StartEventTimer("FEATURES", SmartToolName, "Duration");
        }
        /// <summary>
        /// Sends a Duration event only when Open started a timer. With an empty value, TrackEvent
        /// turns the elapsed time into the value and removes the timer, so opening at 10:00:00 and
        /// leaving at 10:01:30 sends ev=90 once.
        /// </summary>
        public void Track_ST_Leave(string SmartToolName)
        {
            string sLabel = "FEATURES" + SmartToolName + "Duration";
            if (_startedEvents.ContainsKey(sLabel))
            {
                StartTracking(TrackEvent("FEATURES", SmartToolName, "Duration", ""));
            }
        }

        #region Private

        private HttpClient httpClient { get; set; } = new HttpClient();

        private static UATracker _instance;
        private static bool _instanceLoaded;

        private Dictionary<string, DateTime> _startedEvents = new Dictionary<string, DateTime>();

        private bool _sessionStarted = false;
        private string _generalPayload = "";
        private int _errorCount = 0;

        /// <summary>
        /// Each async send is already running when stored; the list only lets Close wait for them.
        /// </summary>
        private List<Task> _runningTasks = new List<Task>();

        /// <summary>
        /// The general payload must exist before Track_Start, since every event begins with it.
        /// </summary>
        private UATracker()
        {
            _active = IsActive;

            GenerateGeneralPayload();
            StartTracking(Track_Start());
        }

        private void StartTracking(Task task)
        {
            _runningTasks.Add(task);
        }

        /// <summary>
        /// Blocks the calling thread, polling every 10 ms, until all event tasks finish, and then
        /// sends the session end. EndSession sends nothing when no event started a session, as when
        /// tracking is off.
        /// </summary>
        public void Close()
        {
            foreach (Task task in _runningTasks)
            {
                while (!task.IsCompleted)
                {
                    Thread.Sleep(10);
                }
            }

            Task oTask = EndSession();
            Thread.Sleep(10);
            while (!oTask.IsCompleted)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Awaited in order, so FirstStart goes out before Started and carries the session start
        /// marker.
        /// </summary>
        private async Task Track_Start()
        {
            await TrackEventOnce("PROGRAM", "FirstStart", AppSettings.PatchID, "").ConfigureAwait(false);
            await TrackEvent("PROGRAM", "Started", AppSettings.PatchID, "").ConfigureAwait(false);
        }

        /// <summary>
        /// Errors, including non-success status codes raised by EnsureSuccessStatusCode, are
        /// swallowed and only counted; the body uses the system default encoding.
        /// </summary>
        private async Task SendPayload(string payload)
        {
            if (_errorCount < 5)
            {
                var TheContent = new ByteArrayContent(Encoding.Default.GetBytes(payload));
                try
                {
                    (await httpClient.PostAsync(GetCurrentUrl(), TheContent).ConfigureAwait(false)).EnsureSuccessStatusCode(); // Close waits for it on the UI thread
                }
                catch (Exception)
                {
                    _errorCount++; // after five failures nothing more is sent
                }
            }
        }

        /// <summary>
        /// The first payload of a session gets sc=start and sets _sessionStarted, which EndSession
        /// later needs in order to send sc=end.
        /// </summary>
        private string GetBasePayload()
        {
            string sPayload = _generalPayload + "&";

            if (_sessionStarted == false)
            {
                sPayload += @"sc=start&";
                _sessionStarted = true;
            }
            return sPayload;
        }

        private async Task EndSession()
        {
            if (_sessionStarted == true)
            {
                string sPayload = GetBasePayload();

                sPayload += @"sc=end&";

                sPayload += @"t=pageview&";
                sPayload += @"dl=" + Uri.EscapeDataString(AppSettings.PatchID);

                await SendPayload(sPayload).ConfigureAwait(false);

                _sessionStarted = false;
            }
        }

        /// <summary>
        /// The tick count makes each request URL different.
        /// </summary>
        private string GetCurrentUrl()
        {
            return _Url + "?z=" + DateTime.Now.Ticks.ToString();
        }

        private async Task TriggerPageview()
        {
            string sPayload = GetBasePayload();
            sPayload += @"t=pageview&";
            sPayload += @"dl=" + Uri.EscapeDataString(AppSettings.PatchID);

            await SendPayload(sPayload).ConfigureAwait(false);
        }

        private void StartEventTimer(string category, string action, string label)
        {
            string sKey = category + action + label;

            if (_startedEvents.ContainsKey(sKey))
            {
                _startedEvents[sKey] = DateTime.Now;
            }
            else
            {
                _startedEvents.Add(sKey, DateTime.Now);
            }
        }

        /// <summary>
        /// Returns without sending when tracking is off or when category or action is empty. With
        /// no explicit value, a running timer under category+action+label supplies the elapsed
        /// whole seconds, and an empty label is replaced by IN_SECONDS. A negative elapsed time is
        /// dropped, but the timer is removed either way.
        /// </summary>
        private async Task TrackEvent(string category, string action, string label, string value = "")
        {
            if (_active == false)
            {
                return;
            }

            if ((!string.IsNullOrEmpty(category)) && (!string.IsNullOrEmpty(action)))
            {
                string sPayload = GetBasePayload();

                sPayload += @"t=event&";
                sPayload += @"ec=" + Uri.EscapeDataString(category);
                sPayload += @"&ea=" + Uri.EscapeDataString(action);
                if (!string.IsNullOrEmpty(label))
                {
                    sPayload += @"&el=" + Uri.EscapeDataString(label);
                }

                if (!string.IsNullOrEmpty(value))
                {
                    sPayload += @"&ev=" + Uri.EscapeDataString(value);
                }
                else
                {
                    string sKey = category + action + label;

                    if (_startedEvents.ContainsKey(sKey))
                    {
                        int iValue = (int)(DateTime.Now - _startedEvents[sKey]).TotalSeconds;
                        if (iValue >= 0)
                        {
                            if (!string.IsNullOrEmpty(label))
                            {
                                sPayload += @"&ev=" + Uri.EscapeDataString(iValue.ToString());
                            }
                            else
                            {
                                sPayload += @"&el=" + Uri.EscapeDataString("IN_SECONDS");
                                sPayload += @"&ev=" + Uri.EscapeDataString(iValue.ToString());
                            }
                        }

                        _startedEvents.Remove(sKey);
                    }
                }

                await SendPayload(sPayload).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Marks an event as sent through a setting named tracking. plus the dashed hex MD5 of
        /// category+action+label. The mark is stored after TrackEvent returns, whether or not
        /// anything reached the server, so the event is attempted once per settings store.
        /// </summary>
        private async Task TrackEventOnce(string category, string action, string label, string value = "")
        {
            MD5 md5Hash = MD5.Create();
            byte[] data = Encoding.ASCII.GetBytes(category + action + label);
            string hash = BitConverter.ToString(md5Hash.ComputeHash(data));

            var sString = AppSettings.GetSetting(@"tracking." + hash, "");
            if (string.IsNullOrEmpty(sString))
            {
                await TrackEvent(category, action, label, value).ConfigureAwait(false);
                AppSettings.SetSetting(@"tracking." + hash, "1");
            }
        }

        /// <summary>
        /// This id and the client id are generated as GUIDs on first use and persisted, so they
        /// stay the same across runs.
        /// </summary>
        private string GetUserId()
        {
            var sUserId = AppSettings.GetSetting(@"tracking.id", "");
            if (string.IsNullOrEmpty(sUserId))
            {
                sUserId = Guid.NewGuid().ToString();
                AppSettings.SetSetting(@"tracking.id", sUserId);
            }
            return sUserId;
        }

        private string GetClientId()
        {
            var sClientId = AppSettings.GetSetting(@"tracking.clientId", "");
            if (string.IsNullOrEmpty(sClientId))
            {
                sClientId = Guid.NewGuid().ToString();
                AppSettings.SetSetting(@"tracking.clientId", sClientId);
            }
            return sClientId;
        }

        /// <summary>
        /// Values from settings and the culture name are added as they stand, while campaign fields
        /// are escaped and appear only when tracking.campaign is set; every part ends with &amp;.
        /// </summary>
        private void GenerateGeneralPayload()
        {
            _generalPayload = @"v=1&";
            _generalPayload += @"tid=" + _UniversalAnalyticsId + @"&";
            _generalPayload += @"aip=1&";

            _generalPayload += @"ds=" + AppSettings.PatchID + @"&";
            _generalPayload += @"cid=" + GetClientId() + @"&";
            _generalPayload += @"uid=" + GetUserId() + @"&";

            var sCampaignSource = AppSettings.GetSetting(@"tracking.campaign", "");
            if (!string.IsNullOrEmpty(sCampaignSource))
            {
                _generalPayload += @"cs=" + Uri.EscapeDataString(sCampaignSource) + @"&";
                _generalPayload += @"cn=" + Uri.EscapeDataString("(partners)") + @"&";
                _generalPayload += @"cm=" + Uri.EscapeDataString("(direct)") + @"&";
            }

            _generalPayload += @"ul=" + CultureInfo.CurrentCulture.Name + @"&";

            _generalPayload += @"ua=" + GetUserAgent() + @"&";
        }

        /// <summary>
        /// Produces PatchID/version, followed on NT systems by (Windows NT major.minor) with ;
        /// WOW64 added only on a 64-bit OS; for example, version 6.2 on a 64-bit OS gives
        /// PatchID/version (Windows NT 6.2; WOW64).
        /// </summary>
        private string GetUserAgent()
        {
            var sUserAgent = AppSettings.PatchID + @"/" + Globals.MainExeVersion;
            var osInfo = Environment.OSVersion;
            if (osInfo.Platform == PlatformID.Win32NT)
            {
                var architecture = (Environment.Is64BitOperatingSystem) ? "; WOW64" : string.Empty;
                var osVersion = String.Format("Windows NT {0}.{1}", osInfo.Version.Major, osInfo.Version.Minor);
                sUserAgent += @" (" + osVersion + architecture + @")";
            }

            return sUserAgent;
        }

        #endregion Private
    }
}
