/*
 * Creates a Windows System Restore point through the WMI SystemRestore class. Before that, CheckSR
 * makes sure the Volume Shadow Copy service is running and sets two System Restore registry values
 * to 0. ResetSR writes the saved originals back afterwards. The originals are kept in static
 * fields and captured once per process. Exceptions in each stage are logged and swallowed rather
 * than passed to the caller.
 */
using System;
using System.ServiceProcess;
using System.Management;
using Microsoft.Win32;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core
{
    public class SystemRestorePoint
    {
        /// <summary>
        /// These numbers are passed as the RestorePointType argument of the WMI CreateRestorePoint
        /// call, so they must keep these values. Only ModifySettings is used in this class.
        /// </summary>
        public enum RestorePointType
        {
            ApplicationInstall = 0,
            ApplicationUninstall = 1,
            CancelledOperation = 13,
            DeviceDriverInstall = 10,
            ModifySettings = 12,
        }

        /// <summary>
        /// Values for the EventType argument of the same WMI call. Only BeginNestedSystemChange is
        /// used here.
        /// </summary>
        public enum EventType
        {
            BeginNestedSystemChange = 102,
            BeginSystemChange = 100,
            EndNestedSystemChange = 103,
            EndSystemChange = 101,
        }

        /// <summary>
        /// null means the value has not been read yet. Once set, later CheckSR calls keep the first
        /// captured value, so a second restore point cannot record the 0 written by an earlier run
        /// as the original.
        /// </summary>
        private static int? origValueSystemRestorePointCreationFrequency = null;
        private static int? origValueScopeSnapshots = null;

        /// <summary>
        /// checks System Restore settings and changes them to create Restore Points
        /// </summary>
        private static void CheckSR()
        {
            
            try
            {
                Logger.Instance.Info("CheckSR");
                ServiceController sc = new ServiceController("VSS");
                Logger.Instance.Info("got VSS");
                if (sc != null)
                {
                    Logger.Instance.Info("In VSS");
                    // A paused service is continued and a stopped one is started; any other state,
                    // such as running, is left alone. Neither call here waits for the service to
                    // reach its new state.
                    if (sc.Status == ServiceControllerStatus.Paused)
                    {
                        Logger.Instance.Info("VSS continue");
                        sc.Continue();
                    }
                    else if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        Logger.Instance.Info("VSS start");
                        sc.Start();
                    }
                    Logger.Instance.Info("VSS close");
                    sc.Close();
                }
                Logger.Instance.Info("open regkey");
                using RegistryKey rkSRSettings = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore", true);
                // Opening the key for writing requires administrator rights. If access is refused,
                // the exception is caught below and the settings stay unchanged.
                if (rkSRSettings != null)
                {
                    Logger.Instance.Info("in regkey");
                    if (origValueSystemRestorePointCreationFrequency == null)
                    {
                        Logger.Instance.Info("in SystemRestorePointCreationFrequency");
                        origValueSystemRestorePointCreationFrequency = 0;
                        // An absent value is recorded as 0, so ResetSR later writes 0 rather than
                        // deleting it. A value stored as something other than a DWORD makes the
                        // int cast throw, which the catch below handles.
                        if (rkSRSettings.GetValue("SystemRestorePointCreationFrequency") != null)
                            origValueSystemRestorePointCreationFrequency = (int)rkSRSettings.GetValue("SystemRestorePointCreationFrequency");
                    }

                    if (origValueScopeSnapshots == null)
                    {
                        Logger.Instance.Info("in ScopeSnapshots");
                        origValueScopeSnapshots = 0;
                        if (rkSRSettings.GetValue("ScopeSnapshots") != null)
                            origValueScopeSnapshots = (int)rkSRSettings.GetValue("ScopeSnapshots");
                    }

                    Logger.Instance.Info("in SetKeys");
                    rkSRSettings.SetValue("SystemRestorePointCreationFrequency", 0); // always allow creating new RestorePoints
                    rkSRSettings.SetValue("ScopeSnapshots", 0); // include all Drives in RestorePoints
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Error creating Restore Point in CheckSR");
                Logger.Instance.Exception(ex);   
            }
        }

        /// <summary>
        /// Writes back only the values CheckSR managed to capture; if both fields are still null,
        /// nothing is written. The fields are not cleared afterwards.
        /// </summary>
        public static void ResetSR()
        {
            try
            {
                using RegistryKey rkSRSettings = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore", true);
                if (rkSRSettings != null)
                {
                    if (origValueSystemRestorePointCreationFrequency.HasValue)
                        rkSRSettings.SetValue("SystemRestorePointCreationFrequency", origValueSystemRestorePointCreationFrequency.Value);
                    if (origValueScopeSnapshots.HasValue)
                        rkSRSettings.SetValue("ScopeSnapshots", origValueScopeSnapshots.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Error creating Restore Point in ResetSR");
                Logger.Instance.Exception(ex);
            }
        }
        /// <summary>
        /// creates a System Restore Point
        /// </summary>
        /// <param name="description">Description of the Restore Point</param>
        public static void CreateRestorePoint(string description)
        {
            // CheckSR runs first so the registry changes are in place before WMI is called. Its
            // own errors are logged and do not stop the attempt.
            CheckSR();
            try
            {
                ManagementScope scope = new ManagementScope(@"\\localhost\root\default");
                ManagementPath path = new ManagementPath("SystemRestore");
                ObjectGetOptions op = new ObjectGetOptions();
                using (ManagementClass glcClass = new ManagementClass(scope, path, op))
                {
                    using (ManagementBaseObject pm = glcClass.GetMethodParameters("Enable"))
                    {
                        pm["Drive"] = @"%SystemDrive%\"; // Enable for Drive C: (SystemDrive)
                        // Enable is invoked before each creation so that System Restore is on for
                        // the system drive when CreateRestorePoint runs.
                        glcClass.InvokeMethod("Enable", pm, null);
                    }

                    using (ManagementBaseObject pm = glcClass.GetMethodParameters("CreateRestorePoint"))
                    {
                        // The current local time in long format is appended in parentheses after
                        // the description, so points with the same description can be told apart.
                        pm["Description"] = description+"("+DateTime.Now.ToLongTimeString()+")";
                        // The enum values go to WMI as plain ints: 102 here and 12 below.
                        pm["EventType"] = (int)EventType.BeginNestedSystemChange;
                        pm["RestorePointType"] = (int)RestorePointType.ModifySettings;
                        glcClass.InvokeMethod("CreateRestorePoint", pm, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Error creating Restore Point \"" + description + "\"");
                Logger.Instance.Exception(ex);
            }
            // This runs after the try/catch, so the registry values are restored whether creation
            // succeeded or failed.
            ResetSR();

        }


    }
}
