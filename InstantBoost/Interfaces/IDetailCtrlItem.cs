/*
 * Contract for a detail list item: display text, category type, and a settable on/off flag.
 */
using System;

namespace InstantBoost.Interfaces
{
    public interface IDetailCtrlItem
    {
        string DisplayName { get; }
        string Description { get; }

        eDetailType Type { get; }
        bool IsActive { get; set; }

        public enum eDetailType
        {
            services,
            startup,
            power
        }
    }
}
