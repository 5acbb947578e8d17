/*
 * Plugs the rule feature into the host's SmartToolBase. The constructor sets the tool's id, its
 * localized name and description, and its pro flag. Check reports how many rules are loaded, and
 * CreateNewCtrl builds the tool's WPF view.
 */
using System;
using System.Linq;
using LorvoTia.Core.Interfaces;
using CleanKeeper;
using System.Windows.Controls;

namespace CleanKeeper
{
    public class CleanKeeperBase : SmartToolBase
    {
        public CleanKeeperBase() : base()
        {
            
            this.Id = "CleanKeeperBase";
            this.Name = Properties.Resources.SmartToolName;
            this.Description = Properties.Resources.SmartToolDescription;
            this.IsPro = true;
        }

        protected override string Check()
        {
            return string.Format(Properties.Resources.Result, CleanKeeperRules.Instance.Rules.Count);
        }

        protected override Control CreateNewCtrl()
        {
            return new CleanKeeper.Controls.BasicOuterView(null);
        }
    }
}
