/*
 * Defines the contract for an updater that checks for updates, updates a product asynchronously
 * and can be stopped mid-process, with nested delegate and event-argument types that carry the
 * product or the current step and byte counts.
 */
using System;
using System.Threading.Tasks;

namespace SoftwareUpdate
{
    public interface IUpdater
    {
        void Check();
        int LastUpdatesFound { get; set; }
        void TerminateCurrentUpdateProcess();
        Task<bool> Update(UpdateProduct product);
        event ProgressEventHandler Progress;

        public delegate void UpdaterCheckDoneEventHandler(object sender);
        public delegate void NewProductFoundEventHandler(object sender, IUpdaterEventArgs e);
        public delegate void ProductUpdateEventHandler(object sender, IUpdaterEventArgs e);
        public delegate void ProgressEventHandler(object sender, IUpdaterProgressEventArgs e);

        /// <summary>
        /// Tags each progress report with its phase, so a Progress value is read against that
        /// phase.
        /// </summary>
        public enum ProgressStep { SearchUpgrades, Download, Install }

        public class IUpdaterEventArgs : EventArgs
        {
            public UpdateProduct Product { get; set; }
        }

        public class IUpdaterProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Nothing here ties Progress to DownloadedBytes over TotalBytes; each value is set on
            /// its own.
            /// </summary>
            public double Progress { get; set; }
            public ProgressStep Step { get; set; }
            public long DownloadedBytes { get; set; }
            public long TotalBytes { get; set; }
        }
    }
}
