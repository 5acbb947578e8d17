using System.Collections.Generic;
using LorvoTia.Core.Helpers;

namespace GameBoost
{
    internal class GameBoostCategory : Interfaces.IDetailCtrlItem
    {
        private static readonly string SettingsPrefix = "GameBoost.";
        public GameBoostCategory(Interfaces.IDetailCtrlItem.eDetailType type)
        {
            Type = type;
        }

        public string DisplayName => Properties.Resources.ResourceManager.GetString(Type.ToString());

        public string Description => Properties.Resources.ResourceManager.GetString(Type.ToString() + ".Description");

        public Interfaces.IDetailCtrlItem.eDetailType Type { get; private set; }

        public bool IsActive
        {
            get => bool.Parse(AppSettings.GetSetting(SettingsPrefix + Type.ToString(), true.ToString()));
            set => AppSettings.SetSetting(SettingsPrefix + Type.ToString(), value.ToString());
        }

        /// <summary>
        /// the enabled categories, as the host reads them
        /// </summary>
        internal static string HostArguments(IEnumerable<GameBoostCategory> categories)
        {
            string arguments = "";
            foreach (var category in categories)
            {
                if (category.IsActive == true)
                {
                    arguments += category.Type.ToString() + " ";
                }
            }
            return arguments;
        }
    }
}
