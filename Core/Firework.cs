/*
 * Keeps a persisted total of successes and a per-session count, and signals a display through a
 * delegate that other code assigns.
 */
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core
{
    public class Firework
    {
        /// <summary>
        /// -1 means the persisted total has not been read yet. The first get loads it from
        /// AppSettings, and text that does not parse as an int becomes 0.
        /// </summary>
        private static int _successCount = -1;
        public static int SessionSuccessCount { get; set; } = 0;
        public static int SuccessCount
        {
            get
            {
                if (_successCount == -1)
                {
                    if (!int.TryParse(AppSettings.GetSetting("SuccessCount", "0"), out _successCount))
                        _successCount = 0;
                }
                return _successCount;
            }

            set
            {
                _successCount = value;
                // Every assignment is written back to AppSettings immediately.
                AppSettings.SetSetting("SuccessCount", _successCount.ToString());
            }
        }

        public delegate void DelegateFire();
        public static DelegateFire DispatchFire;

        public static void Fire(bool IsSuccess=false)
        {
            if (IsSuccess)
            {
                // The increment runs the getter and then the setter, so each success is saved at
                // once. DispatchFire runs whether or not the call was a success.
                SuccessCount++; 
                SessionSuccessCount++;
            }
            if (DispatchFire != null)
                DispatchFire();
        }
    }
}
