/*
 * What a detail row binds to; Category picks the separator's headline resource, and
 * DisplaySeparator says whether one shows.
 */
using System.Windows.Media;

namespace StartUpBooster.Interfaces
{
    public interface IDetailCtrlItem
    {
        string DisplayName { get; }
        bool IsActive { get; set; }
        ImageSource Icon { get; }
        bool DisplaySeparator { get; }
        StartUpEntry.eStartUpCategory Category { get; }
    }
}
