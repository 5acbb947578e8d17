namespace PrivacyShield.Interfaces
{
    /// <summary>
    /// Items shown in a DetailListItem. The control reads ShowSeparator only on its first load. It
    /// writes IsGood from the switch and then reads it back, so the getter decides what the switch
    /// shows.
    /// </summary>
    public interface IDetailCtrlItem
    {
        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        string DisplayName { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        string Description { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is good.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is good; otherwise, <c>false</c>.
        /// </value>
        bool IsGood { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is optional.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is optional; otherwise, <c>false</c>.
        /// </value>
        bool IsOptional { get; }

        /// <summary>
        /// Gets a value indicating whether [show separator].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show separator]; otherwise, <c>false</c>.
        /// </value>
        bool ShowSeparator { get; }
    }
}
