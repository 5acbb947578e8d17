using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using ProcessReportService;
using ProcessViewer;
using Xunit;

namespace LorvoTia.Tests.ProcessViewer
{
    public class ProcessItemsTests
    {
        private static ProcessItems.ProcessSnapshot Snap(int id, string path, double cpuMs = 0, ulong readBytes = 0, Process proc = null)
        {
            return new ProcessItems.ProcessSnapshot
            {
                Id = id, Proc = proc, Path = path,
                TotalProcessorTime = TimeSpan.FromMilliseconds(cpuMs), HasCpu = true,
                ReadBytes = readBytes, HasIo = true,
                WorkingSet = 1024, HasMem = true
            };
        }

        // the first ApplySnapshots only records the time, as the first Refresh of the list view does
        private static ProcessItems Started()
        {
            var items = new ProcessItems();
            items.ApplySnapshots(new List<ProcessItems.ProcessSnapshot>());
            return items;
        }

        [Fact]
        public void ApplySnapshots_GroupsByPath_NotifiesAndRemovesStaleItems()
        {
            var first = new ProcessItems();
            Process own = Process.GetCurrentProcess();
            first.ApplySnapshots(new List<ProcessItems.ProcessSnapshot> { Snap(own.Id, "/apps/own.exe", proc: own) });
            Assert.Empty(first);
            Assert.Throws<InvalidOperationException>(() => own.Id); // the first cycle lets go of the processes it got

            var items = Started();
            var snapshots = new List<ProcessItems.ProcessSnapshot> { Snap(1, "/apps/a.exe"), Snap(2, "/APPS/A.EXE"), Snap(3, "/apps/b.exe") };
            items.ApplySnapshots(snapshots);

            Assert.Equal(2, items.Count);
            var a = items.Single(i => i.FileName == "a.exe");
            Assert.Equal(2, a.ProcessCount);

            var changed = new List<string>();
            a.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            items.ApplySnapshots(snapshots);
            Assert.Contains("CPULoad", changed);

            items.ApplySnapshots(new List<ProcessItems.ProcessSnapshot> { Snap(1, "/apps/a.exe") });
            Assert.Equal(1, a.ProcessCount);
            Assert.Same(a, Assert.Single(items));
        }

        [Fact]
        public void RecalculateUsage_GivesCpuShareAndBytesPerSecond_AndGroupSumsMembers()
        {
            var items = new ProcessItems();
            var first = new ProcessItem(items, 1, Snap(1, "/apps/a.exe", cpuMs: 1000, readBytes: 5000));
            var second = new ProcessItem(items, 1, Snap(2, "/apps/a.exe", cpuMs: 0, readBytes: 0));
            double deltaTime = 2000.0 * Environment.ProcessorCount; // two seconds on all cores

            first.RefreshFromSnapshot(2, TimeSpan.FromMilliseconds(1500), true, 13000, 0, true, 4096, true);
            first.RecalculateUsage(deltaTime);
            second.RefreshFromSnapshot(2, TimeSpan.FromMilliseconds(100), true, 0, 0, false, 0, false);
            second.RecalculateUsage(deltaTime);

            Assert.Equal(500 / deltaTime, first.CPULoadValue, 9);
            Assert.Equal(4000, first.ReadBytesPerSec, 9);
            Assert.Equal(4096, first.MemLoadValue);
            Assert.True(first.IsFresh(2));
            Assert.False(first.IsFresh(3));

            var group = ProcessItem.CreateGroup(items, "/apps/a.exe", "App A", "a");
            group._groupMembers.Add(first);
            group._groupMembers.Add(second);
            group.AggregateGroup();
            Assert.Equal(600 / deltaTime, group.CPULoadValue, 9);
            Assert.Equal(4000, group.ReadBytesPerSec, 9);
            Assert.Equal(4096 + 1024, group.MemLoadValue);
            Assert.Equal("App A", group.DisplayName);
        }

        [Fact]
        public void History_KeepsTheLastSixtySamples()
        {
            var items = new ProcessItems();
            var member = new ProcessItem(items, 0, Snap(1, "/apps/a.exe"));
            var group = ProcessItem.CreateGroup(items, "/apps/a.exe", null, "a");
            group._groupMembers.Add(member);

            // sample i has usage i/100 on odd i, 0 on even i
            double cpuMs = 0;
            for (int i = 0; i < 70; i++)
            {
                cpuMs += i % 2 == 1 ? i * 10 : 0;
                member.RefreshFromSnapshot((ulong)i, TimeSpan.FromMilliseconds(cpuMs), true, 0, 0, true, 0, true);
                member.RecalculateUsage(1000);
                group.AggregateGroup();
            }

            Assert.Equal(60, group.SampleCount);
            Assert.Equal(0, group.GetChronologicalUsage(0), 9);
            Assert.Equal(0.11, group.GetChronologicalUsage(1), 9);
            Assert.Equal(0.69, group.GetLastMinuteMaxUsage(), 9);
            Assert.Equal(0.2, group.GetLastMinuteAverageUsage(), 9);
            Assert.Equal(0.5f, group.LastMinutePercentActivity);
        }

        [Fact]
        public void Sort_ByNameTogglesDirection_AndTiesKeepThePreviousOrder()
        {
            var items = Started();
            items.ApplySnapshots(Enumerable.Range(0, 20).Select(i => Snap(i + 1, $"/apps/p{(i * 7) % 20:00}.exe")).ToList());

            items.SetSortBy(ProcessItems.eSortOrder.Name);
            items.Resort();
            var byName = items.Select(i => i.FileName).ToList();
            Assert.Equal(byName.OrderBy(n => n, StringComparer.OrdinalIgnoreCase), byName);
            Assert.Equal(Enumerable.Range(0, 20), items.Select(i => i.SortPos));

            items.SetSortBy(ProcessItems.eSortOrder.Name);
            items.Resort();
            Assert.Equal(Enumerable.Reverse(byName), items.Select(i => i.FileName));

            // all CPU values are equal: SortPos keeps the previous order
            items.SetSortBy(ProcessItems.eSortOrder.CPU);
            items.Resort();
            Assert.Equal(Enumerable.Reverse(byName), items.Select(i => i.FileName));
        }

        [Fact]
        public void SelectionAndHover_MoveBetweenItems()
        {
            var items = Started();
            items.ApplySnapshots(new List<ProcessItems.ProcessSnapshot> { Snap(1, "/apps/a.exe"), Snap(2, "/apps/b.exe") });
            var a = items[0];
            var b = items[1];
            int selectChanged = 0;
            items.SelectChanged += () => selectChanged++;

            a.Selected = true;
            Assert.Same(a, items.SelectedItem);
            b.Selected = true;
            Assert.False(a.Selected);
            Assert.Same(b, items.SelectedItem);
            Assert.Equal(2, selectChanged);

            a.Hover = true;
            b.Hover = true;
            Assert.False(a.Hover);
            Assert.True(b.Hover);
        }

        [Fact]
        public void Terminate_KillsTheProcessesOfTheGroup()
        {
            using var process = Process.Start("sleep", "30");
            var items = Started();
            items.ApplySnapshots(new List<ProcessItems.ProcessSnapshot> { Snap(process.Id, "/bin/sleep", proc: Process.GetProcessById(process.Id)) });

            Assert.Equal("sleep", items[0].Name);
            items[0].Terminate();
            Assert.True(process.WaitForExit(5000));
        }

        [Fact]
        public async Task ProcessReporter_ReportsAndFetchesCountsThroughTheService_AndMarksOnlyWhatArrived()
        {
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            string baseAddress = $"http://127.0.0.1:{((IPEndPoint)portFinder.LocalEndpoint).Port}/";
            portFinder.Stop();
            var service = new ReportService(baseAddress);
            service.Start();
            try
            {
                ProcessReporter.BaseAddress = baseAddress;
                var item = ProcessItem.CreateGroup(new ProcessItems(), "/apps/noisy.exe", null, "noisy");

                await ProcessReporter.ReportProcessAsync(item.FileName);
                await ProcessReporter.ReportProcessAsync("NOISY.EXE");
                Assert.True(item.IsReported);
                Assert.Equal(2, item.CommunityReportCount);

                // another user reports a file name: the fetch brings its count
                using (var client = new HttpClient())
                {
                    (await client.PostAsync(baseAddress + "report?name=other.exe", null)).EnsureSuccessStatusCode();
                }
                await ProcessReporter.FetchCountsAsync(new List<string> { "other.exe", "noisy.exe", "quiet.exe" });
                Assert.Equal(1, ProcessReporter.GetCount("other.exe"));
                Assert.Equal(2, ProcessReporter.GetCount("noisy.exe"));
                Assert.Equal(0, ProcessReporter.GetCount("quiet.exe"));
                Assert.False(ProcessReporter.IsReported("other.exe"));
            }
            finally
            {
                service.Stop();
            }

            // the service is gone: a report that did not arrive is not marked
            await ProcessReporter.ReportProcessAsync("lost.exe");
            Assert.False(ProcessReporter.IsReported("lost.exe"));
        }
    }
}
