namespace JaldeMex.Installer.Engine.Facade
{
    /// <summary>
    /// Indicate the type of components to sort.
    /// </summary>
    public enum SortTypeDto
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
