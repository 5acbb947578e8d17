/*
 * Tool entry point that owns one shared core. Its check reports the used-space percentage over all
 * valid drives. Each control it creates is built on that same core, so the drive list and scan
 * results are shared by every view.
 */
using System;
using LorvoTia.Core.Interfaces;

namespace MediaFilesManager
{
    public class MediaFilesManagerBase : SmartToolBase
    {
        MediaFilesManagerCore MFMC = new MediaFilesManagerCore();

        public MediaFilesManagerBase()
        {
            Id = "MediaFilesManagerBase";
            Name = Properties.Resources.SmartToolName;
            Description = Properties.Resources.SmartToolDescription;
            IsPro = false;
        }

        protected override string Check()
        {
            long SizeTotal = 0;
            long UsedSpaceTotal = 0;

            foreach (var PartitionItem in MFMC.Partitions)
            {
                SizeTotal += PartitionItem.Size;
                UsedSpaceTotal += PartitionItem.UsedSpace;
            }

            // Gives summed used space over summed capacity as a percentage; 300 GB used on 1000 GB
            // of drives gives 30.
            return String.Format(Properties.Resources.SmartToolResult, (double)UsedSpaceTotal / (double)SizeTotal * 100);
        }

        protected override System.Windows.Controls.Control CreateNewCtrl()
        {
            return new Controls.BasicOuterView(new Controls.MediaFilesManagerCtrl(this.MFMC));
        }
    }
}
