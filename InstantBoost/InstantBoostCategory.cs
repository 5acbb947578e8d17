/*
 * Describes one boost category that is shown in the detail list and turned into host arguments.
 * Display text is looked up in resources by the enum name. The on/off flag is stored in app
 * settings under "InstantBoost." plus the type, and defaults to true when unset.
 */
using System;
using System.Collections.Generic;
using System.Text;

using InstantBoost.Interfaces;

using LorvoTia.Core.Helpers;

namespace InstantBoost
{
    class InstantBoostCategory : IDetailCtrlItem
    {
        public InstantBoostCategory(IDetailCtrlItem.eDetailType type)
        {
            Type = type;
        }

        /// <summary>
        /// the categories InstantBoostBase offers
        /// </summary>
        internal static List<InstantBoostCategory> Offered() => new List<InstantBoostCategory>()
            { new InstantBoostCategory(IDetailCtrlItem.eDetailType.services),
              new InstantBoostCategory(IDetailCtrlItem.eDetailType.startup),
              new InstantBoostCategory(IDetailCtrlItem.eDetailType.power)};

        public string DisplayName { get => Properties.Resources.ResourceManager.GetString(Type.ToString()); }
        /// <summary>
        /// The key is the enum name plus ".Description", e.g. "services.Description".
        /// </summary>
        public string Description { get => Properties.Resources.ResourceManager.GetString(Type + ".Description"); }
        public IDetailCtrlItem.eDetailType Type { get; private set; }

        public bool IsActive
        {
            // bool.Parse throws if the stored text is not "True" or "False" (case is ignored).
            get { return bool.Parse(AppSettings.GetSetting("InstantBoost." + Type, bool.TrueString)); }
            set { AppSettings.SetSetting("InstantBoost." + Type, value.ToString()); }
        }

        /// <summary>
        /// the enabled categories, as the host reads them
        /// </summary>
        internal static string HostArguments(IEnumerable<InstantBoostCategory> categories)
        {
            // Each active type is followed by a space, so all three active gives "services startup
            // power "; with none active the result is an empty string.
            string arguments = "";
            foreach (InstantBoostCategory cat in categories)
            {
                if (cat.IsActive)
                    arguments += cat.Type.ToString() + " ";
            }
            return arguments;
        }
    }
}
