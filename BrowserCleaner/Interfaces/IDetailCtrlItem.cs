/*
 * Describes a toggleable, named cleaning entry with a count and nested sub-entries.
 */
using System.Collections.Generic;

namespace BrowserCleaner.Interfaces
{
    public interface IDetailCtrlItem
    {
        string DisplayName { get; }
        bool IsActive { get; set; }
        int Count { get; }
        IEnumerable<IDetailCtrlItem> SubItems { get; }
    }
}
