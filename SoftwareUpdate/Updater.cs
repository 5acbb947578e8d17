/*
 * Base for update sources. Check runs the subclass's AsyncCheck on a thread-pool task and returns
 * at once. The subclass reports what it finds through ProductFound, ProgressChange and
 * OnProductUpgrade, which raise the public events. UpdaterCheckDone is raised on that worker
 * thread once the search ends.
 */
using System;
using System.Threading.Tasks;

namespace SoftwareUpdate
{
    public abstract class Updater : IUpdater
    {
        protected Updater()
        {

        }
        private Task _actionTask;
        public int LastUpdatesFound { get; set; }

        public string  Id { get; protected set; }
        public string  Name { get; protected set; }

        protected abstract void AsyncCheck();
        public virtual void TerminateCurrentUpdateProcess() { }


        public event IUpdater.NewProductFoundEventHandler NewProductFound;
        public event IUpdater.ProductUpdateEventHandler ProductUpdate;
        public event IUpdater.UpdaterCheckDoneEventHandler UpdaterCheckDone;
        public event IUpdater.ProgressEventHandler Progress;

        public void Check()
        {
            _actionTask = Task.Factory.StartNew(() =>
            {
                AsyncCheckOuter();
            });
        }


        /// <summary>
        /// Resets the count, reports 0 and 100 around the search, and logs any exception so that
        /// UpdaterCheckDone is still raised after a failed search.
        /// </summary>
        private void AsyncCheckOuter()
        {
            LastUpdatesFound = 0;
            ProgressChange(0, IUpdater.ProgressStep.SearchUpgrades);
            try
            {
                AsyncCheck();
            }
            catch (Exception ex)
            {
                LorvoTia.Core.Helpers.Logger.Instance.Exception(ex, "Updater check");
            }
            ProgressChange(100, IUpdater.ProgressStep.SearchUpgrades);
            if (UpdaterCheckDone != null)
            {
                UpdaterCheckDone(this);
            }
        }

        /// <summary>
        /// The count rises before listeners are notified, and it includes every reported product
        /// whether or not a listener keeps it.
        /// </summary>
        protected void ProductFound(UpdateProduct newProduct)
        {
            LastUpdatesFound++;
            var args = new IUpdater.IUpdaterEventArgs();
            args.Product = newProduct;
            if (NewProductFound != null)
            {
                NewProductFound(this, args);
            }
        }
        protected void ProgressChange(double newProgress, IUpdater.ProgressStep progressStep, long downloadedBytes = 0, long totalBytes = 0)
        {
            var args = new IUpdater.IUpdaterProgressEventArgs();
            args.Progress = newProgress;
            args.Step = progressStep;
            args.DownloadedBytes = downloadedBytes;
            args.TotalBytes = totalBytes;
            if (Progress != null)
            {
                Progress(this, args);
            }
        }

        protected void OnProductUpgrade(UpdateProduct product)
        {
            var args = new IUpdater.IUpdaterEventArgs();
            args.Product = product;
            if (ProductUpdate!=null)
            {
                ProductUpdate(this, args);
            }
        }

        /// <summary>
        /// The base source cannot update anything, so it reports failure.
        /// </summary>
        public virtual Task<bool> Update(UpdateProduct product)
        {
            return Task.FromResult<bool>(false);
        }
     }
}
