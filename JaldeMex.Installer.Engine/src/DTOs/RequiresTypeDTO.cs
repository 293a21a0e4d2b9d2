using JaldeMex.Installer.Data.Structures;

namespace JaldeMex.Installer.Engine.DTOs
{
    /// <summary>
    /// Tells how a component's list of required components is evaluated: any needs at least one of
    /// them installed, all needs every one.
    /// </summary>
    public enum RequiresTypeDTO
    {
        /// <summary>
        /// As the first member, unknown has the value 0. A field that was never set therefore reads
        /// as unknown, not as any or all.
        /// </summary>
        unknown,

        /// <summary>
        /// One or more of the required components needs to be installed
        /// </summary>
        any,

        /// <summary>
        /// All of the required components need to be installed.
        /// </summary>
        all
    }
}
