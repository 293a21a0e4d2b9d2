using System;
using System.Linq;
using JaldeMex.Installer.Cryptography;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Logging;

namespace JaldeMex.Installer.Engine.LocalOfferCode
{
    /// <summary>
    /// Checks local offer codes (encrypted bit masks of unlocked offers) and the offer ids of locked components
    /// against the codes stored in the database.
    /// </summary>
    public class LocalOfferCodeService : ILocalOfferCodeService
    {
        private readonly IDatabaseService _databaseService;

        public LocalOfferCodeService(IDatabaseService databaseService)
        {
            _databaseService = databaseService;
        }

        /// <summary>
        /// Whether the code decrypts to a valid local offer code; a code that cannot be decrypted is refused.
        /// </summary>
        public bool ValidateLocalOfferCode(string code)
        {
            try
            {
                return UserFunctions.ValidateCode(code);
            }
            catch (Exception exception)
            {
                UpdateLog.Error("Local offer code refused: " + exception.Message);
                return false;
            }
        }

        public bool IsLocalOfferIdUnlocked(string id)
        {
            // A null or empty id is never unlocked and the database is not queried for it;
            // otherwise one stored code holding the id is enough.
            return !string.IsNullOrEmpty(id) && _databaseService.GetLocalOfferCodes().Any(code => IsIdInCode(id, code));
        }

        /// <summary>
        /// A stored code that cannot be decrypted or read counts as not holding the id, so one bad
        /// code does not stop the remaining codes from being checked.
        /// </summary>
        private static bool IsIdInCode(string id, string code)
        {
            try
            {
                return UserFunctions.IsIDInCode(id, code);
            }
            catch (Exception exception)
            {
                UpdateLog.Error("Local offer id " + id + " not unlocked: " + exception.Message);
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
