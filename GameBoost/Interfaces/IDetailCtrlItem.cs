/*
 * Describes one toggleable list item: its kind, its display texts, and whether it is active.
 */
namespace GameBoost.Interfaces
{
    public interface IDetailCtrlItem
    {
        enum eDetailType { services, startup, power, gamemode, prioritize };
        string DisplayName { get; }
        string Description { get; }
        eDetailType Type { get; }
        bool IsActive { get; set; }
    }
}
