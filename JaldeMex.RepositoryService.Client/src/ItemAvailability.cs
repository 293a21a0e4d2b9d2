namespace JaldeMex.RepositoryService.Client
{
    /// <summary>
    /// Whether an item is installed in a target configuration.
    /// </summary>
    public enum ItemAvailability
    {
        /// <summary>
        /// NotAvailable is the first member, so default(ItemAvailability) means not installed.
        /// </summary>
        NotAvailable,
        Available
    }
}
