/*
 * Represents each boost category the host can apply. It takes its display texts from resources
 * keyed by the enum name and stores its on/off state in app settings under a "GameBoost."-prefixed
 * key. HostArguments turns the active categories into the space-separated argument string passed
 * to the host.
 */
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

        /// <summary>
        /// the categories GameBoostBase offers
        /// </summary>
        internal static List<GameBoostCategory> Offered() =>
            new List<GameBoostCategory>(
            new[]
            {
                new GameBoostCategory(Interfaces.IDetailCtrlItem.eDetailType.services),
                new GameBoostCategory(Interfaces.IDetailCtrlItem.eDetailType.startup),
                new GameBoostCategory(Interfaces.IDetailCtrlItem.eDetailType.power),
                new GameBoostCategory(Interfaces.IDetailCtrlItem.eDetailType.gamemode),
                new GameBoostCategory(Interfaces.IDetailCtrlItem.eDetailType.prioritize),

            }
        );

        /// <summary>
        /// The enum name is the resource key, so the power category looks up "power".
        /// </summary>
        public string DisplayName => Properties.Resources.ResourceManager.GetString(Type.ToString());

        /// <summary>
        /// The description key adds a suffix to the enum name, for example "power.Description".
        /// </summary>
        public string Description => Properties.Resources.ResourceManager.GetString(Type.ToString() + ".Description");

        public Interfaces.IDetailCtrlItem.eDetailType Type { get; private set; }

        public bool IsActive
        {
            // A category with no stored value counts as active. The key is built as, for example,
            // "GameBoost.startup", and bool.Parse throws if the stored text is not a boolean.
            get => bool.Parse(AppSettings.GetSetting(SettingsPrefix + Type.ToString(), true.ToString()));
            // Each write goes straight to settings, so there is no in-memory copy to keep in sync.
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
                    // Each enabled name is followed by a space, so services and gamemode give
                    // "services gamemode ", and nothing enabled gives an empty string.
                    arguments += category.Type.ToString() + " ";
                }
            }
            return arguments;
        }
    }
}
