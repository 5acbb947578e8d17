/*
 * Keeps a static list of window ids paired with callbacks that show them, so code can bring up a
 * window by id without holding a reference to it.
 */
using System.Collections.Generic;

namespace LorvoTia.Core.Helpers
{
    public class WindowManager
    {
        public delegate void Invoke_Show();

        private class ManagedWindow
        {
            public string Id { get; private set; }

            public Invoke_Show Show { get; private set; }

            public ManagedWindow(string id, Invoke_Show show)
            {
                Id = id;
                Show = show;
            }
        }

        private static List<ManagedWindow> _ManagedWindows = new List<ManagedWindow>();

        private WindowManager()
        {
        }

        public static void RegisterWindow(string Id, Invoke_Show Show)
        {
            _ManagedWindows.Add(new ManagedWindow(Id, Show));
        }

        /// <summary>
        /// Runs every callback registered under the id, since duplicates are allowed, and returns
        /// false when none matches; the comparison is ordinal and case-sensitive.
        /// </summary>
        public static bool ShowWindow(string Id)
        {
            bool shown = false;
            foreach (var oManagedWindow in _ManagedWindows)
            {
                if (Id.Equals(oManagedWindow.Id))
                {
                    oManagedWindow.Show();
                    shown = true;
                }
            }
            return shown;
        }
    }
}
