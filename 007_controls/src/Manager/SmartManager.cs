using System;
using System.Runtime.Serialization.Json;

using LorvoTia.Core.Helpers;
using LorvoTia.settings;
using LorvoTia.StartupPrograms;
using LorvoTia.Controls;
using LorvoTia.Core;

namespace LorvoTia.Manager
{
	class SmartManager
	{
		public static SmartManager Instance
		{
			get { return instance.Value; }
		}

		private static readonly Lazy<SmartManager> instance =
			new Lazy<SmartManager>(() => new SmartManager());

		private SmartManager()
		{
		}
	}
}
