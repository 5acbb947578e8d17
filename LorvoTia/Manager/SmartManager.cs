/*
 * Builds and holds the lists of smart checks, modes and tools as a lazily created singleton. The
 * constructor fills each list in a fixed order, so that order is the order callers see. Init must
 * run before tools are opened by Id. It stores the callback Dialogs uses to open a tool and
 * registers every tool Id with WindowManager.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using LorvoTia.Controls;
using LorvoTia.Core;

namespace LorvoTia.Manager
{
	/// <summary>
	/// Owns the smart checks, modes and tools of the parts in the build (one creation line each, in the order shown).
	/// </summary>
	class SmartManager
	{
		public static SmartManager Instance
		{
			get { return instance.Value; }
		}

		/// <summary>
		/// Lazy's default thread-safe mode lets the constructor run at most once, even on
		/// concurrent first access.
		/// </summary>
		private static readonly Lazy<SmartManager> instance =
			new Lazy<SmartManager>(() => new SmartManager());

		public List<ISmartCheck> SmartChecks { get; } = new List<ISmartCheck>();
		public List<ISmartMode> SmartModes { get; } = new List<ISmartMode>();
		public List<ISmartTool> SmartTools { get; } = new List<ISmartTool>();

		private SmartManager()
		{
			#region smart checks
			SmartChecks.Add(new BrowserCleaner.BrowserCleanerBase());
			SmartChecks.Add(new SmartCleaner.SmartCleanerBase());
			SmartChecks.Add(new StartUpBooster.StartUpBoosterBase());
			SmartChecks.Add(new WindowsServicesOptimizer.WindowsServicesOptimizerBase());
			SmartChecks.Add(new RegistryCleaner.RegistryCleanerBase());
			SmartChecks.Add(new PrivacyShield.PrivacyShieldBase());

			#endregion

			#region smart modes
			SmartModes.Add(new InstantBoost.InstantBoostBase());
			SmartModes.Add(new GameBoost.GameBoostBase());

			#endregion

			#region smart tools
			SmartTools.Add(new SmartDiskView.SmartDiskViewBase());
			SmartTools.Add(new ProcessViewer.ProcessViewerBase());
			SmartTools.Add(new MediaFilesManager.MediaFilesManagerBase());
			SmartTools.Add(new CloudManager.CloudManagerBase());
			SmartTools.Add(new UninstallWizard.UninstallWizardBase());
			SmartTools.Add(new SoftwareUpdate.SoftwareUpdateBase());
			SmartTools.Add(new DuplicateFinder.DuplicateFinderBase());
			SmartTools.Add(new CleanKeeper.CleanKeeperBase());

			#endregion
		}

		/// <summary>
		/// openSmartTool shows a tool by Id; Dialogs.OpenSmartTool and WindowManager.ShowWindow lead there.
		/// </summary>
		public void Init(Dialogs.DelegateOpenSmartTool openSmartTool)
		{
			Dialogs.OpenSmartTool = openSmartTool;
			foreach (ISmartTool smartTool in SmartTools)
			{
				// The Id is read once into a local, so each registered lambda keeps its own tool's
				// Id even if the property later changes.
				string id = smartTool.Id;
				WindowManager.RegisterWindow(id, () => Dialogs.ShowSmartTool(id));
			}
		}
	}
}
