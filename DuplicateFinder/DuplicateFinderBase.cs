/*
 * Exposes the duplicate finder as a smart tool. The constructor sets its id and its localized name
 * and description, and Check always reports no error.
 */
using LorvoTia.Core.Interfaces;
using System.Windows;
using System.Windows.Controls;
using DuplicateFinder.Model;
using LorvoTia.Core.Helpers;
using DuplicateFinder.Controls;
using DuplicateFinder.Properties;

namespace DuplicateFinder
{
    public class DuplicateFinderBase : SmartToolBase
    {
        private DuplicateFinderStateManager duplicateFinderStateManager = DuplicateFinderStateManager.Instance;

        public DuplicateFinderBase()
        {
            Id = "DuplicateFinderBase";
            Name = Resources.SmartToolName;
            Description = Resources.SmartToolDescription;
        }

        /// <summary>
        /// String error or empty (no error)
        /// </summary>
        /// <returns></returns>
        protected override string Check() => "";

        /// <summary>
        /// Returns the shared state manager's current view, so every call hands out the same
        /// singleton-owned control.
        /// </summary>
        protected override Control CreateNewCtrl() => duplicateFinderStateManager.CurrentUI;
    }
}
