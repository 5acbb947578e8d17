/*
 * Collects a hardware and operating-system summary of the local machine through WMI queries and
 * formats it as text for the PCInfoCtrl view. Each public property runs its query only on first
 * read, stores the result in a private field, and builds its display string from that cached data.
 * Check reads most of the properties, which fills those caches. GetReadableComputerInfo joins all
 * sections into one report. The two static helpers wrap the WMI searcher and class lookups that
 * the properties share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using PCInfo.Controls;
using PCInfo.Properties;

namespace PCInfo
{
    public class PCInfoBase: LorvoTia.Core.Interfaces.SmartToolBase
    {
        /// <summary>
        /// Each field is null until its property first runs, and non-null afterwards, so later
        /// reads reuse the first query's result instead of asking WMI again.
        /// </summary>
        private string _osName = null;
        private List<string> _videoDevices = null;
        private string _mainBoard = null;
        private string _cpu = null;
        private List<string> _monitors = null;
        private string _ramDevices = null;
        private List<string> _disks = null;

        public PCInfoBase()
        {
            this.Id = "PCInfoBase";
            this.Name = Resources.SmartToolName;
            this.Description = Resources.SmartToolDescription;
        }
        /// <summary>
        /// Reading each property runs its WMI query and caches the result, so later reads by the
        /// control or the report are cheap; only the machine name is returned.
        /// </summary>
        protected override string Check()
        {
            string compName = Environment.MachineName;
            var video = Video;
            var mainBoard = Mainboard;
            var cpu = CPU;
            var monitor = Monitor;
            var ram = RAM;
            var disk = Disk;

            return compName;
        }

        /// <summary>
        /// The control gets this instance so it can read the cached properties.
        /// </summary>
        protected override Control CreateNewCtrl() { return new PCInfoCtrl(this); }

        /// <summary>
        /// Each section is the resource heading, a colon, a newline, the value, then a blank line.
        /// Multi-line sections such as Disk, Monitor and Video place one device per line under
        /// their heading.
        /// </summary>
        public string GetReadableComputerInfo()
        {
            string result = Resources.Headline + "\n\n";
            result += Resources.OS + ":" + "\n" + OSName + "\n\n";
            result += Resources.Disk + ":" + "\n" + Disk + "\n\n";
            result += Resources.CPU + ":" + "\n" + CPU + "\n\n";
            result += Resources.RAM + ":" + "\n" + RAM + "\n\n";
            result += Resources.Mainboard + ":" + "\n" + Mainboard + "\n\n";
            result += Resources.Monitor + ":" + "\n" + Monitor + "\n\n";

            result += Resources.Video + ":" + "\n" + Video + "\n\n";

            return result;
        }

        public string OSName
        {
            get
            {
                // If Caption comes back null and there is no build number, the field stays null
                // and the next read queries WMI again.
                if (_osName == null)
                {
                    using (var mngOS = GetMngObj("Win32_OperatingSystem"))
                    {
                        _osName = mngOS.GetPropertyValue("Caption") as string;
                        string buildNumber = mngOS.GetPropertyValue("BuildNumber") as string;
                        if (!string.IsNullOrEmpty(buildNumber))
                        {
                            // For example, a Caption of "Windows" with build "19045" gives
                            // "Windows (Version: 19045)".
                            _osName += " (Version: " + buildNumber + ")";
                        }
                    }
                }
                return _osName;
            }
        }

        public string Video
        {
            get
            {
                if (_videoDevices == null)
                {
                    _videoDevices = new List<string>();
                    // Only controllers reporting Status 'OK' are listed; each one's Description is
                    // stored in query order.
                    using var mngObjs = GetMngObjCollection("SELECT * FROM Win32_VideoController WHERE Status = 'OK'");
                    foreach (var mngObj in mngObjs)
                    {
                        // Each returned object is disposed once its Description has been read.
                        using (mngObj)
                        {
                            var name = mngObj.GetPropertyValue("Description") as string;
                            _videoDevices.Add(name);
                        }
                    }
                }
                string result = "";
                foreach (var item in _videoDevices)
                {
                    // A newline is added only once result holds text, so ["A","B"] gives "A\nB".
                    // An empty first entry adds no separator before the next one.
                    if (!string.IsNullOrEmpty(result)) result += "\n";
                    result += item;
                }

                return result;
            }
        }

        public string Mainboard
        {
            get
            {
                if (_mainBoard == null)
                {
                    using (var mngBoard = GetMngObj("Win32_BaseBoard"))
                    {
                        _mainBoard = mngBoard.GetPropertyValue("Product") as string;
                        // Only the first Win32_BaseBoard instance is used. A null Manufacturer
                        // still appends " ()", and a null Product leaves just the bracketed part.
                        _mainBoard += " (" + mngBoard.GetPropertyValue("Manufacturer")?.ToString() + ")";
                    }
                }
                
                return _mainBoard;
            }
        }

        public string CPU
        {
            get
            {
                if (_cpu == null)
                {
                    using (var mngCpu = GetMngObj("Win32_Processor"))
                    {
                        _cpu = mngCpu.GetPropertyValue("Name") as string;
                        // The unboxing casts need the WMI values to arrive as uint.
                        // NumberOfLogicalProcessors is concatenated as an object, so it needs no
                        // cast.
                        uint numberOfCores = (uint)mngCpu.GetPropertyValue("NumberOfCores");
                        _cpu += " (" + numberOfCores.ToString() + " cores, " + mngCpu.GetPropertyValue("NumberOfLogicalProcessors") + " threads)";
                        // CurrentClockSpeed is in MHz, so dividing by 1000.0 gives GHz as a
                        // double; 3600 gives "~3.6 GHz".
                        var ghz = (uint)mngCpu.GetPropertyValue("CurrentClockSpeed") / 1000.0;
                        _cpu += " ~" + ghz.ToString() + " GHz";
                    }
                }

                return _cpu;
            }
        }

        public string Monitor
        {
            get
            {
                if (_monitors == null)
                {
                    _monitors = new List<string>();
                    // This query uses the root\wmi namespace rather than the default. An exception
                    // there is swallowed, leaving whatever monitors were added so far; the list is
                    // then non-null, so the query is not retried.
                    try
                    {
                        using ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\wmi", "SELECT * FROM WmiMonitorID");
                        using ManagementObjectCollection monitors = mos.Get();
                        foreach (ManagementObject mo in monitors)
                        {

                            string name = "";
                            try
                            {
                                dynamic userFriendlyNameData = mo["UserFriendlyName"];
                                // UserFriendlyName is a numeric array read up to
                                // UserFriendlyNameLength entries. Each entry is converted to a
                                // char, and zero entries are skipped rather than ending the name.
                                ushort userFriendlyNameLength = (ushort)mo["UserFriendlyNameLength"];
                                for (ushort i = 0; i < userFriendlyNameLength; i++)
                                {
                                    var part = Convert.ToChar(userFriendlyNameData[i]);
                                    // If a conversion throws partway through, the characters
                                    // already gathered stay in name.
                                    if (part != '\0') name += part;
                                }
                            }
                            catch (Exception)
                            {}

                            string manufacturer = "";
                            try
                            {
                                dynamic manufacturerData = mo["ManufacturerName"];
                                // ManufacturerName is read until the first zero entry or at most
                                // 64 entries, whichever comes first.
                                for (ushort i = 0; i < 64; i++)
                                {
                                    var part = Convert.ToChar(manufacturerData[i]);
                                    if (part == '\0') break;
                                    manufacturer += part;
                                }
                            }
                            catch (Exception)
                            {}

                            // The manufacturer is appended in brackets only when one was found, so
                            // a monitor with neither value is added as an empty string.
                            if (!string.IsNullOrEmpty(manufacturer)) name += " (" + manufacturer + ")";

                            _monitors.Add(name);
                        }
                    }
                    catch (Exception)
                    { }
                }

                string result = "";
                foreach (var item in _monitors)
                {
                    if (!string.IsNullOrEmpty(result)) result += "\n";
                    result += item;
                }

                return result;
            }
        }

        public string RAM
        {
            get
            {
                if (_ramDevices == null)
                {
                    // Starting from "" marks the cache as filled, so the modules are enumerated
                    // once.
                    _ramDevices = "";
                    ulong sizeInBytes = 0;
                    Dictionary<ulong, int> ramConfigInBytes = new Dictionary<ulong, int>();
                    using var mngObjs = GetMngObjCollection("SELECT * FROM Win32_PhysicalMemory");
                    foreach (var mngObj in mngObjs)
                    {
                        using (mngObj)
                        {
                            ulong sizeOfDevice = (ulong)mngObj.GetPropertyValue("Capacity");
                            sizeInBytes += sizeOfDevice;
                            // Modules are grouped by exact capacity in bytes; the dictionary maps
                            // each capacity to its module count.
                            if (ramConfigInBytes.Keys.Contains(sizeOfDevice)) ramConfigInBytes[sizeOfDevice]++;
                            else ramConfigInBytes.Add(sizeOfDevice, 1);
                        }
                    }
                    
                    // Total size comes first, then the grouping. For example, two 8 GiB modules
                    // and one 4 GiB module give the 20 GiB total followed by "(2 x 8 GiB, 1 x 4
                    // GiB)" in Globals' size format.
                    _ramDevices = Globals.SizeInBytesToString(sizeInBytes, true);
                    _ramDevices += " (";
                    int sizeConfigCounter = 0;
                    foreach (var device in ramConfigInBytes)
                    {
                        if (sizeConfigCounter > 0) _ramDevices += ", ";
                        _ramDevices += device.Value.ToString() + " x " + Globals.SizeInBytesToString(device.Key, true);
                        sizeConfigCounter++;
                    }
                    _ramDevices += ")";
                }
                return _ramDevices;
            }
        }

        public string Disk
        {
            get
            {
                if (_disks == null)
                {
                    _disks = new List<string>();
                    using var mngObjs = GetMngObjCollection("SELECT * FROM Win32_DiskDrive WHERE Status = 'OK'");
                    foreach (var mngObj in mngObjs)
                    {
                        using (mngObj)
                        {
                            var name = mngObj.GetPropertyValue("Caption") as string;
                            // Convert.ToUInt64 turns a null Size into 0 rather than throwing.
                            string size = Globals.SizeInBytesToString(Convert.ToUInt64(mngObj.GetPropertyValue("Size")), true);
                            // Each entry ends with a trailing space after the closing bracket, and
                            // that space is kept in the joined output.
                            _disks.Add(name + " (" + size + ") ");
                        }
                    }
                }
                
                string result = "";
                foreach (var item in _disks)
                {
                    if (!string.IsNullOrEmpty(result)) result += "\n";
                    result += item;
                }

                return result;
            }
        }
        
        //
        // static helper methods/objects
        //

        static private ManagementObjectCollection GetMngObjCollection(string SelectQuery)
        {
            // The searcher is disposed once Get returns; callers enumerate and dispose the
            // returned collection themselves.
            ManagementObjectCollection retVal = null;
            using (var ms = new ManagementObjectSearcher(SelectQuery))
            {
                retVal = ms.Get(); 
            }
            return retVal; 
        }

        static private ManagementObject GetMngObj(string className)
        {
            using ManagementClass mngClass = new ManagementClass(className);
            using var mngCollection = mngClass.GetInstances(); // the object handed back stays usable
            foreach (ManagementObject mngObject in mngCollection)
            {
                // Returns the first non-null instance of the class, or null when the class has no
                // instances.
                if (mngObject != null) return mngObject;
            }
            return null;
        }
    }
}
