namespace JaldeMex.Installer.Engine
{
    /// <summary>
    /// Marks the services that the facade creates and holds.
    /// </summary>
    public interface IBaseService
    {
    }
}
