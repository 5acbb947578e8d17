/*
 * Lets shared code ask the main window to re-check its unlocked state or to start unlocking,
 * through two static delegates that other code assigns.
 */
using System.Windows;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core
{
    public class UnlockableWindow
    {
        public delegate void DelegateCheckIfUnlocked();
        public delegate void DelegateClickUnlock();
        public static DelegateCheckIfUnlocked CheckIfUnlockedMainWindow;
        public static DelegateClickUnlock ClickUnlockMainWindow;

        /// <summary>
        /// Each method calls its delegate only if one is assigned; otherwise it does nothing.
        /// </summary>
        public static void CheckIfUnlocked()
        {
            if (CheckIfUnlockedMainWindow != null)
                CheckIfUnlockedMainWindow();
        }
        public static void ClickUnlock()
        {
            if (ClickUnlockMainWindow != null)
                ClickUnlockMainWindow();
        }
    }
}
