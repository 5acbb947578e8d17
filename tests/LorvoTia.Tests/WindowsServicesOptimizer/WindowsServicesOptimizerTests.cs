/*
 * Checks that WindowsServiceOptimizerCore.SortItems groups services by recommended start mode,
 * marks where each later group starts, counts services whose current mode differs from the
 * recommendation, and exposes the running services a boost would stop.
 */
using System.Linq;
using System.ServiceProcess;
using WindowsServicesOptimizer;
using Xunit;

namespace LorvoTia.Tests.WindowsServicesOptimizer
{
    public class WindowsServicesOptimizerTests
    {
        /// <summary>
        /// Passes the name as both name and display name, and treats the service as running unless
        /// told otherwise.
        /// </summary>
        private static WindowsService Service(string name, ServiceStartMode startMode, ServiceStartMode? optStartMode, bool running = true)
        {
            return new WindowsService(name, name, startMode, running, optStartMode);
        }

        [Fact]
        public void SortItems_GroupsByRecommendationAndCountsOptimizable()
        {
            WindowsServiceOptimizerCore core = new WindowsServiceOptimizerCore();

            int optimizable = core.SortItems(new[]
            {
                Service("Optional", ServiceStartMode.Automatic, null),
                Service("Telemetry", ServiceStartMode.Automatic, ServiceStartMode.Disabled),
                Service("Search", ServiceStartMode.Manual, ServiceStartMode.Manual),
                Service("Audio", ServiceStartMode.Automatic, ServiceStartMode.Automatic),
                Service("Maps", ServiceStartMode.Automatic, ServiceStartMode.Manual, false),
            });

            // Only Maps (Automatic to Manual) and Telemetry (Automatic to Disabled) differ from
            // their recommendation, hence the returned count of 2.
            Assert.Equal(2, optimizable);
            Assert.Equal(new[] { "Audio", "Maps", "Search", "Telemetry", "Optional" }, core.Items.Select(s => s.Name));
            // Separators fall on Maps, Telemetry and Optional, the first entries of the Manual,
            // Disabled and unrecommended groups after the leading Automatic group.
            Assert.Equal(new[] { false, true, false, true, true }, core.Items.Select(s => s.DisplaySeparator));
            Assert.Equal(new[] { false, true, false, true, false }, core.Items.Select(s => s.IsOptimizable));

            // a boost stops the running services that are not needed
            Assert.Equal(new[] { "Search", "Telemetry" }, core.BoostCandidates.Select(s => s.Name));
        }
    }
}
