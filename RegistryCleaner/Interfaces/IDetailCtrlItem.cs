/*
 * Describes a detail-list entry, with text values and a settable active flag.
 */
namespace RegistryCleaner.Interfaces
{
    public interface IDetailCtrlItem
    {
        string DisplayName { get; }
        string Description { get; }
        string LastCount { get; }
        bool IsActive { get; set; }
    }
}
