using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using LorvoTia.Core.Helpers;
using Newtonsoft.Json;

namespace ProcessViewer
{
    /// <summary>
    /// Community reports of disruptive processes, kept per file name by the report service
    /// whose base address is the app.config key ProcessReportURL.
    /// </summary>
    public static class ProcessReporter
    {
        #region --- Members ---

        /// <summary>
        /// Endpoint names are appended directly, so the value must end with a path separator. It is
        /// null if the key is missing.
        /// </summary>
        internal static string BaseAddress = ConfigurationManager.AppSettings["ProcessReportURL"];

        private static readonly HttpClient Client = new HttpClient();
        private static readonly ConcurrentDictionary<string, int> Counts = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only the names reported successfully by this process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> Reported = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region --- Public Methods ---

        /// <summary>
        /// A null name or an unknown name gives 0.
        /// </summary>
        public static int GetCount(string fileName) => Counts.TryGetValue(fileName ?? "", out int count) ? count : 0;

        public static bool IsReported(string fileName) => Reported.ContainsKey(fileName ?? "");

        /// <summary>
        /// fetches the report counts of the file names from the service
        /// </summary>
        public static async Task FetchCountsAsync(List<string> fileNames)
        {
            try
            {
                // Sends a JSON array of names and expects a name-to-count map back. Errors are
                // only logged and earlier counts stay.
                var response = await Client.PostAsync(BaseAddress + "counts", new StringContent(JsonConvert.SerializeObject(fileNames)));
                var counts = JsonConvert.DeserializeObject<Dictionary<string, int>>(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
                // Names missing from the answer keep their previous count.
                foreach (var count in counts)
                {
                    Counts[count.Key] = count.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Exception(ex, "ProcessReporter FetchCounts");
            }
        }

        /// <summary>
        /// reports the file name as disruptive; the service answers its new count
        /// </summary>
        public static async Task ReportProcessAsync(string fileName)
        {
            try
            {
                var response = await Client.PostAsync(BaseAddress + "report?name=" + Uri.EscapeDataString(fileName), null);
                // On any failure, neither the count nor the reported flag is changed.
                Counts[fileName] = int.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
                Reported[fileName] = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Exception(ex, "ProcessReporter Report " + fileName);
            }
        }

        #endregion
    }
}
