using System;

namespace JaldeMex.Installer.Engine.LocalOfferCode
{
    /// <summary>
    /// This interface defines the accessible members of the Local Offer Code service class.
    /// </summary>
    public interface ILocalOfferCodeService : IDisposable
    {
        /// <summary>
        /// Checks if a local offer code with the given id has been verified.
        /// </summary>
        /// <param name="id">The local offer code id to check.</param>
        /// <returns>True if the id belongs to a verified local offer code, false otherwise.</returns>
        bool IsLocalOfferIdUnlocked(string id);

        /// <summary>
        /// Takes the code itself. IsLocalOfferIdUnlocked later asks by id.
        /// </summary>
        bool ValidateLocalOfferCode(string code);
    }
}
