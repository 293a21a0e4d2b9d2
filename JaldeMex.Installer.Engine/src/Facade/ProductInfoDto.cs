/*
 * Holds a product's identifier, name and display name as settable properties.
 */
namespace JaldeMex.Installer.Engine.Facade
{
    public class ProductInfoDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
