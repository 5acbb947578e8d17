/*
 * Compares every installed service with a recommended start mode from a JSON file, applies the
 * recommendations, and can stop services for a while. Check refills Items in place, so views
 * holding that list see new results. Solve changes the start modes of optimizable items.
 * Boost(true) stops running services recommended as Manual or Disabled and remembers their names,
 * so that Boost(false) can start them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Newtonsoft.Json;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace WindowsServicesOptimizer
{
    public class WindowsServiceOptimizerCore
    {
        /// <summary>
        /// service name and recommended start mode of the services the optimizer knows
        /// </summary>
        internal static string DataFile { get; } = Globals.AbsoluteResourcesDirectory + "services.json";

        public List<WindowsService> Items { get; } = new List<WindowsService>();

        private readonly List<string> _boostedServices = new List<string>();

        public int Check()
        {
            // The file is read again on every check, and a missing or malformed file throws out of
            // Check. Lookups are case-sensitive, and a service absent from the file gets a null
            // recommendation, which marks it optional.
            Dictionary<string, ServiceStartMode> recommendations = JsonConvert.DeserializeObject<Dictionary<string, ServiceStartMode>>(File.ReadAllText(DataFile));
            List<WindowsService> services = new List<WindowsService>();

            foreach (ServiceController sc in ServiceController.GetServices())
            {
                using (sc)
                {
                    ServiceStartMode optStartMode;
                    services.Add(new WindowsService(sc.ServiceName, sc.DisplayName, sc.StartType, sc.Status == ServiceControllerStatus.Running,
                        recommendations.TryGetValue(sc.ServiceName, out optStartMode) ? optStartMode : (ServiceStartMode?)null));
                }
            }

            return SortItems(services);
        }

        /// <summary>
        /// groups the services by recommended start mode (optional ones last), marks where a group begins, returns the count of optimizable services
        /// </summary>
        internal int SortItems(IEnumerable<WindowsService> services)
        {
            // A null recommendation stands in as int.MaxValue, so it sorts after every real mode.
            // Groups therefore follow Boot, System, Automatic, Manual, Disabled, then optional
            // services, each group by display name.
            List<WindowsService> sorted = services.OrderBy(s => s.OptStartMode ?? (ServiceStartMode)int.MaxValue).ThenBy(s => s.DisplayName).ToList();
            Items.Clear();
            Items.AddRange(sorted);

            // Starting at 1 leaves the first item's flag as it is; e.g. the modes Automatic,
            // Automatic, Manual give false, false, true.
            for (int i = 1; i < Items.Count; i++)
            {
                Items[i].DisplaySeparator = Items[i].OptStartMode != Items[i - 1].OptStartMode;
            }

            return Items.Count(s => s.IsOptimizable);
        }

        public int Solve()
        {
            foreach (WindowsService s in Items.Where(s => s.IsOptimizable))
            {
                s.ChangeStartMode(s.OptStartMode.Value);
            }

            // Counted again after the changes, so services whose change failed are still reported.
            return Items.Count(s => s.IsOptimizable);
        }

        /// <summary>
        /// the running services a boost stops
        /// </summary>
        internal IEnumerable<WindowsService> BoostCandidates
        {
            get
            {
                return Items.Where(s => s.IsRunning && (s.OptStartMode == ServiceStartMode.Manual || s.OptStartMode == ServiceStartMode.Disabled));
            }
        }

        public void Boost(bool active)
        {
            if (active)
            {
                // A boost before any check first builds Items, since the candidates come from it;
                // IsRunning is the state seen at that check.
                if (Items.Count == 0)
                {
                    Check();
                }

                foreach (WindowsService s in BoostCandidates)
                {
                    try
                    {
                        using (ServiceController sc = new ServiceController(s.Name))
                        {
                            sc.Stop();
                            // Only services whose Stop call did not throw are remembered; Stop
                            // asks for the stop without waiting for it to finish.
                            _boostedServices.Add(s.Name);
                        }
                    }
                    catch (Exception x)
                    {
                        Logger.Instance.Exception(x, "Boost stop " + s.Name);
                    }
                }
            }
            else
            {
                foreach (string name in _boostedServices)
                {
                    try
                    {
                        using (ServiceController sc = new ServiceController(name))
                        {
                            sc.Start();
                        }
                    }
                    catch (Exception x)
                    {
                        Logger.Instance.Exception(x, "Boost start " + name);
                    }
                }

                // Cleared even when a start failed, so a later Boost(false) does not retry it.
                _boostedServices.Clear();
            }
        }
    }
}
