/*
 * Acts as the cloud manager's smart tool: it publishes itself through the static Instance and
 * builds its status text from a provider name. Check reads the last provider name from app
 * settings, while UpdateConnectionState sets the status directly.
 */
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using CloudManager.Properties;

namespace CloudManager
{
	public class CloudManagerBase : SmartToolBase
	{
		public static CloudManagerBase Instance { get; private set; }

		public CloudManagerBase()
		{
			// Each construction overwrites Instance, so it points to the most recently created
			// object.
			Instance = this;
			Id = "CloudManagerBase";
			Name = Resources.SmartToolName;
			Description = Resources.SmartToolDescription;
			IsPro = false;
		}

		protected override string Check()
		{
			string lastProvider = AppSettings.GetSetting("CloudManager_LastProviderName", "");
			if (!string.IsNullOrEmpty(lastProvider))
				return string.Format(Resources.ConnectedTo, lastProvider);
			return Resources.SmartToolResult;
		}

		public void UpdateConnectionState(string providerName)
		{
			// A null or empty name shows the generic result text, matching Check when no provider
			// is saved.
			if (string.IsNullOrEmpty(providerName))
			{
				StateText = Resources.SmartToolResult;
				return;
			}
			StateText = string.Format(Resources.ConnectedTo, providerName);
		}

		protected override Control CreateNewCtrl()
		{
			return new CloudManager.Controls.CloudManagerCtrl();
		}
	}
}
