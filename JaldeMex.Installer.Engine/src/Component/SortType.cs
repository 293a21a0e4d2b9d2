namespace JaldeMex.Installer.Engine.Component
{
    /// <summary>
    /// Indicate the type of components to sort.
    /// </summary>
    public enum SortType
    {
        /// <summary>
        /// Sorting with Name.
        /// </summary>
        Name,

        /// <summary>
        /// Sorting with Label
        /// </summary>
        Label
    }
}
