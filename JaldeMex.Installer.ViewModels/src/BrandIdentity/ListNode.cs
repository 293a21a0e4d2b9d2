namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// A row of the brand's tree list control (a view, not rebuilt): AddOnViewModel reads the node it shows.
    /// </summary>
    public class ListNode
    {
        /// <summary>
        /// Typed as object, so readers must cast to the node type they expect.
        /// </summary>
        public object AssociatedNode { get; set; }
    }
}
