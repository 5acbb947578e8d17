/*
 * Runs winget through cmd.exe to list available upgrades, to look up an installer hash, and to
 * upgrade a package, while parsing their console output. During an upgrade, progress comes from
 * winget's progress bars until a PowerShell poll of Delivery Optimization reports growing byte
 * counts. From then on only the poll drives the download percentage. The shared volatile flags
 * link the two readers and let TerminateCurrentUpdateProcess mark a running upgrade as killed.
 * After an upgrade, success is judged by listing upgrades for that id again.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorvoTia.Core.Helpers;

namespace SoftwareUpdate.UpdaterEngine
{
    public class UpdaterWinget : Updater
    {
        protected override void AsyncCheck()
        {
            GetUpgrades();
        }

        /// <summary>
        /// Removes double quotes and percent signs before wrapping, so a value cannot close the
        /// quotes or expand a cmd variable. An empty value adds nothing, which lists every upgrade.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return "\"" + value.Replace("\"", "").Replace("%", "") + "\"";
        }

        /// <summary>
        /// With noEvent set, the call only verifies: it neither logs nor raises product events, and
        /// returns whether any table row remained.
        /// </summary>
        protected bool GetUpgrades(string specificId = "", bool noEvent = false)
        {
            if (!noEvent)
            {
                Logger.Instance.Info("GetUpgrades");
            }
            using (var p = new Process())
            {
                p.StartInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    Arguments = "/c winget list --upgrade-available --accept-source-agreements " + QuoteArgument(specificId),
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8
                };

                p.Start();
                // Output is read to the end before WaitForExit, so winget never blocks on a full
                // output pipe.
                bool hasFoundSomething = ReadUpgrades(p.StandardOutput, noEvent);
                p.WaitForExit();
                return hasFoundSomething;
            }
        }

        /// <summary>
        /// Reads the table(s) of "winget list --upgrade-available"; true if any line follows the first head line.
        /// </summary>
        internal bool ReadUpgrades(System.IO.TextReader output, bool noEvent)
        {
            bool hasFoundSomething = false;
            string result = "";
            List<string> allResults = new List<string>();
            int headIndex = -1;
            // The separator line is never stored. headIndex points at the stored line just before
            // it, which is the column header, so the RemoveRange call below drops everything up to
            // and including that header. Progress-bar lines are also left out of the stored list.
            while ((result = output.ReadLine()) != null)
            {
                if (headIndex < 0 && result.StartsWith("----"))
                {
                    headIndex = allResults.Count - 1;
                }
                else
                {
                    if (!IsProgressLine(result, IUpdater.ProgressStep.SearchUpgrades))
                    {
                        allResults.Add(result);
                    }
                }
            }

            //remove all first lines incl. headline "----- ...."
            allResults.RemoveRange(0, headIndex + 1);

            if (headIndex >= 0)
            {
                foreach (var line in allResults)
                {
                    try
                    {
                        var product = new UpdateProduct(this, line);
                        // Rows with an empty Id, such as footer lines, and blacklisted rows are
                        // not reported. Reported rows become Updater.ProductFound calls.
                        if (!string.IsNullOrEmpty(product.Id) && !UpdateMachine.Instance.IsOnBlacklist(product))
                        {
                            if (!noEvent)
                            {
                                ProductFound(product);
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Set for every row after the header, even ones that failed to parse or were
                    // filtered out.
                    hasFoundSomething = true;
                }
            }
            return hasFoundSomething;
        }
        private bool IsProgressLine(string line, IUpdater.ProgressStep progressStep)
        {
            // Lines that start with a bar are consumed as progress. For example, a last "█" at
            // index 16 gives 15 / 30 * 100 = 50. Once the Delivery Optimization monitor is active,
            // these readings are dropped so the two sources do not compete.
            if (line.StartsWith(@"  █"))
            {
                if (!_doMonitorActive)
                {
                    double barLength = line.LastIndexOf("█") - 1;
                    ProgressChange(barLength / 30 * 100, progressStep);
                }
                return true;
            }
            else
            if (line.StartsWith(@"  ▒"))
            {
                if (!_doMonitorActive)
                {
                    ProgressChange(1, progressStep);
                }
                return true;
            }
            return false;
        }
      
        /// <summary>
        /// Returns true only if a progress bar appeared. The first non-progress line after a bar is
        /// reported once as the Install step at 100.
        /// </summary>
        internal async Task<bool> HandleOutput(System.IO.TextReader output)
        {
            bool wasProgress = false;
            bool installReported = false;
            string line;
            while ((line = await output.ReadLineAsync()) != null)
            {
                if (IsProgressLine(line, IUpdater.ProgressStep.Download))
                {
                    wasProgress = true;
                }
                else if (wasProgress && !installReported)
                {
                    ProgressChange(100, IUpdater.ProgressStep.Install);
                    installReported = true;
                }
            }

            return wasProgress; // installed/updated successfully
        }

        // Gets installer sha256 hash from "winget show" for DO FileId matching
        private string GetInstallerHash(string packageId)
        {
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        Arguments = "/c winget show --id " + QuoteArgument(packageId) + " --accept-source-agreements",
                        CreateNoWindow = true,
                        StandardOutputEncoding = System.Text.Encoding.UTF8
                    };

                    p.Start();
                    // The hash is read to end of output before the 15-second wait starts, so the
                    // timeout only covers the process exit. Both a timeout and a failure to find a
                    // hash still return whatever hash was read, possibly null.
                    string hash = ReadInstallerHash(p.StandardOutput);
                    if (!p.WaitForExit(15000))
                    {
                        try { p.Kill(); } catch { }
                        Logger.Instance.Error("GetInstallerHash timed out");
                    }
                    return hash;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error("GetInstallerHash failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Takes the first 64-hex-digit run on each line that mentions sha256, lowercased. If
        /// several lines match, the last one wins.
        /// </summary>
        internal static string ReadInstallerHash(System.IO.TextReader output)
        {
            string hash = null;
            string line;
            while ((line = output.ReadLine()) != null)
            {
                if (line.IndexOf("sha256", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var match = System.Text.RegularExpressions.Regex.Match(line, @"[0-9a-fA-F]{64}");
                    if (match.Success)
                    {
                        hash = match.Value.ToLowerInvariant();
                    }
                }
            }
            return hash;
        }

        // Monitors real download progress via Windows' built-in Delivery Optimization service.
        // Windows knows how many bytes are being downloaded - we just read that number and
        // calculate the percentage ourselves.
        private volatile bool _doMonitorActive;

        /// <summary>
        /// The script polls Delivery Optimization every 1500 ms for the download whose FileId
        /// equals the hash, printing "DO|downloaded|size" or "IDLE". Cancellation kills PowerShell,
        /// which ends the reader, and the finally block kills it if it is still running.
        /// </summary>
        private async Task MonitorDownloadProgress(string hash, CancellationToken ct)
        {
            string script = @"
$hash = 'HASH_PLACEHOLDER'
while ($true) {
    $item = Get-DeliveryOptimizationStatus | Where-Object { $_.FileId -eq $hash -and $_.Status -eq 'Downloading' } | Select-Object -First 1
    if ($item) {
        [Console]::WriteLine('DO|' + $item.TotalBytesDownloaded + '|' + $item.FileSize)
        [Console]::Out.Flush()
    } else {
        [Console]::WriteLine('IDLE')
        [Console]::Out.Flush()
    }
    Start-Sleep -Milliseconds 1500
}".Replace("HASH_PLACEHOLDER", hash);

            // -EncodedCommand expects Base64 of the UTF-16LE script text, which is what
            // Encoding.Unicode produces.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(script);
            string encoded = System.Convert.ToBase64String(bytes);

            using (var p = new Process())
            {
                p.StartInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -EncodedCommand " + encoded,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8
                };

                // Kill PowerShell immediately when cancelled - no waiting for next Get-DeliveryOptimizationStatus call
                var registration = ct.Register(() => { try { p.Kill(); } catch { } });

                p.Start();
                Logger.Instance.Debug("DO Monitor started for hash: " + hash);
                try
                {
                    await ReadDeliveryOptimization(p.StandardOutput);
                }
                catch (System.Exception ex)
                {
                    Logger.Instance.Error("DO Monitor error: " + ex.Message);
                }
                finally
                {
                    registration.Dispose();
                    try { if (!p.HasExited) p.Kill(); } catch { }
                    Logger.Instance.Debug("DO Monitor stopped");
                }
            }
        }

        /// <summary>
        /// Reads the monitor's "DO|downloaded|total" lines and reports the download progress.
        /// </summary>
        internal async Task ReadDeliveryOptimization(System.IO.TextReader output)
        {
            // The first reading only sets the baseline. For example, readings of 10 MB then 30 MB
            // of 60 MB report 50%, and a repeated 30 MB reports nothing. IDLE lines are ignored.
            long prevDownloaded = -1;
            string line;
            while ((line = await output.ReadLineAsync()) != null)
            {
                if (line.StartsWith("DO|"))
                {
                    string[] parts = line.Split('|');
                    if (parts.Length == 3 &&
                        long.TryParse(parts[1], out long downloaded) &&
                        long.TryParse(parts[2], out long total) &&
                        total > 0)
                    {
                        // Only trust the reading if bytes are actually growing
                        // Prevents 100% from a stale/completed entry in DO's list
                        if (prevDownloaded >= 0 && downloaded > prevDownloaded)
                        {
                            double progress = (double)downloaded / total * 100.0;
                            // Capped at 99 so that 100 is only shown by the Install step after
                            // winget finishes.
                            ProgressChange(System.Math.Min(progress, 99.0), IUpdater.ProgressStep.Download, downloaded, total);
                            _doMonitorActive = true;
                        }
                        prevDownloaded = downloaded;
                    }
                }
            }
        }

        private volatile bool _currentUpdateProcessTerminated;
        private const int UpdateNotApplicable = unchecked((int)0x8A15002B); // winget's exit code: no applicable upgrade found
        /// <summary>
        /// Kills every process named winget, not only the one started by Update. Update then sees
        /// the flag and returns false.
        /// </summary>
        public override void TerminateCurrentUpdateProcess()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName("winget");
                foreach (var currProcess in processes)
                {
                    try
                    {
                        currProcess.Kill();
                        _currentUpdateProcessTerminated = true;
                    }
                    finally
                    {
                        currProcess.Dispose();
                    }
                }
            }
            catch (System.Exception)
            {
                // Ignore
            }
        }

        public async override Task<bool> Update(UpdateProduct product)
        {
            Logger.Instance.Info("Upgrade: " + product.Id + " (" + product.DisplayName + ")");

            // Both flags are reset per upgrade, so a previous kill or monitor run does not affect
            // this one.
            _currentUpdateProcessTerminated = false;
            _doMonitorActive = false;
            ProgressChange(0, IUpdater.ProgressStep.Download);

            // Get hash in background before winget runs
            Task<string> hashTask = Task.Run(() => GetInstallerHash(product.Id));

            // winget upgrade is started only after the hash lookup has returned, so the monitor
            // can run from the start of the download.
            string hash = await hashTask; // get it as early as possible
            Logger.Instance.Debug("Installer hash: " + (hash ?? "not found"));

            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    Arguments = "/c winget upgrade --force --accept-package-agreements --accept-source-agreements --id " + QuoteArgument(product.Id),
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8
                };
                p.Start();

                // Start DO monitor now (winget process is already running)
                using (var cts = new CancellationTokenSource())
                {
                    Task doMonitorTask = null;
                    // Without a hash there is no monitor, and progress comes only from winget's
                    // bars.
                    if (!string.IsNullOrEmpty(hash))
                    {
                        doMonitorTask = MonitorDownloadProgress(hash, cts.Token);
                    }

                    // Returns when winget closes its output, so by then the download and install
                    // output is over.
                    bool progressStarted = await HandleOutput(p.StandardOutput);

                    cts.Cancel();
                    if (doMonitorTask != null)
                    {
                        try { await doMonitorTask; } catch { } // PowerShell kill may cause exception, that's expected
                    }

                    // Ensure we always reach 100% at the end, regardless of which path winget took
                    ProgressChange(100, IUpdater.ProgressStep.Install);

                    p.WaitForExit();

                    if (_currentUpdateProcessTerminated)
                    {
                        Logger.Instance.Error("Skip - process was killed");
                        return false;
                    }

                    // No progress bar plus exit code 0 or "not applicable" means nothing was
                    // downloaded. The product's installed version is blacklisted, which also
                    // lowers the stored count, and the upgrade is reported as successful.
                    if (!progressStarted && (p.ExitCode == 0 || p.ExitCode == UpdateNotApplicable))
                    {
                        // Already uptodate, so we don't need to search again. It must be done.
                        UpdateMachine.Instance.SetOnBlacklist(product);
                        return true;
                    }

                    // Lists upgrades for this id again: if no row remains, the upgrade counts as
                    // successful and ProductUpdate fires, which lowers the stored count in the
                    // update machine.
                    bool upgradeSuccessful = !GetUpgrades(product.Id, true);
                    if (upgradeSuccessful)
                    {
                        OnProductUpgrade(product);
                        Logger.Instance.Info("Upgrade successful: " + product.Id);
                    }
                    else
                    {
                        Logger.Instance.Error("Upgrade failed, still upgradable: " + product.Id);
                    }
                    return upgradeSuccessful;
                }
            }
        }


    }
}
//--------------------------------------------------------------------------------
