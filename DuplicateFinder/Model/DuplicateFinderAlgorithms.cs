/*
 * Finds groups of identical files in stages, each of which drops files without a match: first by
 * size, then by MD5 of the first 200 bytes, then of the first 5120 bytes, then of the whole file.
 * Each stage passes only groups of two or more to the next. Progress goes through the target set
 * by SetProgressTarget, with the three hashing stages covering 0 to 0.6, 0.6 to 0.8 and 0.8 to
 * 0.999. Each final group becomes a Duplicate whose original has the earliest LastWriteDate.
 * GetGroupedByHashesAsync runs the search on a background task with its own cancellation source,
 * which Cancel, IsRunning and IsCanceled observe.
 */
using DuplicateFinder.FileSystem;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace DuplicateFinder.Model
{
    public class DuplicateFinderAlgorithms
    {
        private DuplicateFinderAlgorithms.Delegate_SetProgress setProgress;
        private Task _task;
        /// <summary>
        /// Must be called before a search starts, because every hashed file calls this target.
        /// Returning false from it stops hashing of the current group.
        /// </summary>
        public void SetProgressTarget(DuplicateFinderAlgorithms.Delegate_SetProgress target)
        {
            setProgress = target;
        }
        public  ObservableCollection<Duplicate> Duplicates { get; private set; } = new ObservableCollection<Duplicate>();

        private CancellationTokenSource _cancelation = new CancellationTokenSource();
        public DuplicateFinderAlgorithms()
        {
        }
        /// <summary>
        /// On success the list is left as it is; on failure it is rebuilt from the files still on
        /// disk.
        /// </summary>
        public void DeleteFilesComplete(bool success)
        {
            if (!success)
            {
                this.RebuildDuplicatesList();
            }
        }
        /// <summary>
        /// Keeps only files that still exist. If a group's original is gone, its oldest surviving
        /// duplicate takes its place. A group is kept while at least one duplicate remains besides
        /// the original. If the original was deleted and two duplicates remain, the group keeps one
        /// original and one duplicate; with one left, the group is dropped. The result replaces
        /// Duplicates as a new collection.
        /// </summary>
        private void RebuildDuplicatesList()
        {
            ObservableCollection<Duplicate> observableCollection = new ObservableCollection<Duplicate>();
            foreach (Duplicate current in this.Duplicates)
            {
                List<FileInfo> list = current.Duplicates.AsParallel<FileInfo>().Where(delegate (FileInfo dup)
                {
                    return System.IO.File.Exists(dup.GetPath());
                }).ToList<FileInfo>();
                if (list.Count > 0)
                {
                    FileInfo fileInfo = current.Original;
                    if (!System.IO.File.Exists(fileInfo.GetPath()))
                    {
                        fileInfo = (from item in list
                                    orderby item.LastWriteDate
                                    select item).ToList<FileInfo>()[0];
                        list.Remove(fileInfo);
                    }
                    if (list.Count + 1 >= 2)
                    {
                        observableCollection.Add(new Duplicate(fileInfo, list));
                    }
                }
            }
            this.Duplicates = observableCollection;
        }
        public void Cancel()
        {
            this._cancelation.Cancel();
        }
        /// <summary>
        /// False when no search has started yet; true only while the task has not completed.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                bool? running;
                if (_task == null)
                {
                    running = null;
                }
                else
                {
                    running = !_task.IsCompleted;
                }
                return running ?? false;
            }
        }
        public bool IsCanceled
        {
            get
            {
                bool? canceled;
                if (_task == null)
                {
                    canceled = null;
                }
                else
                {
                    canceled = _task.IsCanceled;
                }
                return canceled ?? false;
            }
        }
        public Task GetGroupedByHashesAsync(FileInfo[] files)
        {
            // A new search starts only if none has run or the previous task completed; otherwise
            // the running task is returned and the files passed now are ignored. Each run gets a
            // fresh cancellation source, so an earlier Cancel does not affect it.
            if (this._task == null || (this._task?.IsCompleted ?? false))
            {
                this._cancelation = new CancellationTokenSource();
                CancellationToken token = this._cancelation.Token;
                this._task = Task.Run(delegate ()
                {
                    this.GetGroupedByHashes(token, files);
                    token.ThrowIfCancellationRequested(); // the search stops quietly: this makes the task canceled
                }, token);
            }
            return this._task;
        }
        /// <summary>
        /// Runs the search synchronously. It clears Duplicates first, so an earlier run's results
        /// are lost even if this run is cancelled.
        /// </summary>
        public void GetGroupedByHashes(CancellationToken cancellationToken, FileInfo[] files)
        {
            Duplicates.Clear();
            try
            {
                ConcurrentDictionary<ulong, FileInfo[]> sizeGroupedDictionary = this.GetGroupedBySize(files);
                ConcurrentDictionary<string, FileInfo[]> filesByHashOfFirst200Bytes = GetGroupedByHashesByBit(sizeGroupedDictionary, cancellationToken, 200ul, "", 0, 0.6);
                // Each stage's output is copied into tempDic and the original is cleared before
                // the next stage reads it.
                ConcurrentDictionary<string, FileInfo[]> tempDic = new ConcurrentDictionary<string, FileInfo[]>(filesByHashOfFirst200Bytes);
                filesByHashOfFirst200Bytes.Clear();
                ConcurrentDictionary<string, FileInfo[]> filesByHashOfFirst5KB = GetGroupedByHashesByBit(tempDic, cancellationToken, 5120, "", 0.6, 0.2);
                tempDic = new ConcurrentDictionary<string, FileInfo[]>(filesByHashOfFirst5KB);
                filesByHashOfFirst5KB.Clear();
                // A hash size of 0 makes GetHash hash each file in full.
                ConcurrentDictionary<string, FileInfo[]> filesByHashesOnFullLenght = GetGroupedByHashesByBit(tempDic, cancellationToken, 0, "", 0.8, 0.199);
                foreach (KeyValuePair<string, FileInfo[]> item in filesByHashesOnFullLenght)
                {
                    // Sorting by LastWriteDate makes the earliest-written file the original and
                    // the rest its duplicates. With times t1 < t2 < t3, t1 is the original and t2
                    // and t3 are duplicates.
                    List<FileInfo> items = (from file in item.Value
                                            orderby file.LastWriteDate
                                            select file).ToList<FileInfo>();
                    List<FileInfo> range = items.ToList<FileInfo>();
                    range.RemoveAt(0);
                    this.Duplicates.Add(new Duplicate(items[0], range));
                }
            }
            catch (OperationCanceledException) { }
        }


        /// <summary>
        /// Hashes every file of every input group and merges the per-group results by hash key.
        /// Groups from different input keys that share a hash therefore end up in one array.
        /// TotalCount and the shared index, passed by ref, make progress run over all files of the
        /// stage rather than per group. The 64-bit branch also stops an OperationCanceledException
        /// at each group.
        /// </summary>
        private ConcurrentDictionary<string, FileInfo[]> GetGroupedByHashesByBit<T>(ConcurrentDictionary<T, FileInfo[]> dictionary, CancellationToken cancellationToken, ulong hashsize, string progressText, double progressOffset = 0, double progressFactor = 1)
        {
            ConcurrentDictionary<string, FileInfo[]> result = new ConcurrentDictionary<string, FileInfo[]>();

            int TotalCount = 0;
            foreach(var item in dictionary)
                TotalCount += item.Value.Length;
            int index = 0;
            if (System.Environment.Is64BitProcess)
            {
                foreach (var item in dictionary)
                    try
                    {
                        foreach (var itemInDictionary in this.InternalGetGroupedByHashes(cancellationToken, item, hashsize, progressText, TotalCount, ref index, progressOffset, progressFactor))
                        {
                            if (!result.TryAdd(itemInDictionary.Key, itemInDictionary.Value))
                                result[itemInDictionary.Key] = result[itemInDictionary.Key].Concat(itemInDictionary.Value).ToArray();
                        }
                    }
                    catch (OperationCanceledException) { }
            }
            else
            {
                foreach (var item in dictionary)
                    foreach (var itemInDictionary in this.InternalGetGroupedByHashes(cancellationToken, item, hashsize, progressText, TotalCount, ref index, progressOffset, progressFactor))
                    {
                        if (!result.TryAdd(itemInDictionary.Key, itemInDictionary.Value))
                            result[itemInDictionary.Key] = result[itemInDictionary.Key].Concat(itemInDictionary.Value).ToArray();
                    }
            }
            return result;
        }
        /// <summary>
        /// Files whose hashing throws are left out of every group. A cancellation request stops the
        /// loop but still returns the groups found so far.
        /// </summary>
        private ConcurrentDictionary<string, FileInfo[]> InternalGetGroupedByHashes<T>(CancellationToken cancellationToken, KeyValuePair<T, FileInfo[]> pair, ulong hashsize, string progressText, int totalCount, ref int index, double progressOffset = 0, double progressFactor = 1)
        {
            ConcurrentDictionary<string, FileInfo[]> retVal = new ConcurrentDictionary<string, FileInfo[]>();
            Dictionary<string, List<FileInfo>> filesByHash = new Dictionary<string, List<FileInfo>>();
            foreach (var file in pair.Value)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;
                else
                {
                    // index is raised before hashing, so progress also counts files that fail.
                    // With 50 files, progressFactor 0.6 and offset 0, the 25th file reports
                    // 25/50*0.6 = 0.3 and 25*100/50 = 50 as the percentage text.
                    if (!this.setProgress(((double)++index / totalCount * progressFactor + progressOffset), string.Format(Properties.Resources.ProgressAlgo, index * 100 / totalCount)))
                        return new ConcurrentDictionary<string, FileInfo[]>();
                    try
                    {
                        string hash = file.GetHash(hashsize);
                        if (!filesByHash.ContainsKey(hash))
                            filesByHash.Add(hash, new List<FileInfo>());
                        filesByHash[hash].Add(file);
                    }
                    catch (Exception) { }
                }
            }
            foreach (var hashGroup in filesByHash)
            {
                // A hash held by only one file is dropped, since that file has no duplicate in
                // this group.
                if (hashGroup.Value.Count > 1)
                    retVal.TryAdd(hashGroup.Key, hashGroup.Value.ToArray());
            }
            return retVal;
        }

        /// <summary>
        /// Groups files in parallel by Size and keeps only sizes shared by more than one file. Each
        /// size key is unique, so every TryAdd succeeds, and the concurrent dictionary accepts adds
        /// from ForAll's parallel workers.
        /// </summary>
        private ConcurrentDictionary<ulong, FileInfo[]> GetGroupedBySize(FileInfo[] fileList)
        {
            ConcurrentDictionary<ulong, FileInfo[]> result = new ConcurrentDictionary<ulong, FileInfo[]>();
            (from file in fileList.AsParallel()
             group file by file.Size into fileGroup
             where fileGroup.Count<FileInfo>() > 1
             select fileGroup).ForAll(group => result.TryAdd(group.Key, group.ToArray()));
            return result;
        }
        /// <summary>
        /// Receives progress as a fraction plus a display text. Returning false asks the current
        /// hashing group to stop.
        /// </summary>
        public delegate bool Delegate_SetProgress(double value, string text);
    }
}
