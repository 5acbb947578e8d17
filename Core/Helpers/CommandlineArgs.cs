/*
 * Holds the switches that Globals.ParseCommandLine parses from the command line. Every value
 * starts at an empty default (false, zero or an empty string), so an absent switch reads as off,
 * and zero in ResX, ResY or DPIScalingFactor means not given.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace LorvoTia.Core.Helpers
{
    public class CommandlineArgs
    {
        public Boolean NoCheckForUpdate { get; set; } = false;
        public double DPIScalingFactor { get; set; } = 0.0;
        public Boolean ResetWelcome { get; set; } = false;
        public Boolean ResetNews { get; set; } = false;
        public UInt32 ResX { get; set; } = 0;
        public UInt32 ResY { get; set; } = 0;
        public Boolean ForceRes { get; set; } = false;
        public Boolean ForceFree { get; set; } = false;
        public Boolean ForceSale { get; set; } = false;
        public Boolean DebugLog { get; set; } = false;
        public Boolean ForceUWP { get; set; } = false;
        public String LogFilePath { get; set; } = "";
        public String Language { get; set; } = "";
    }

}
