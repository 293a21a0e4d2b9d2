// Stand-in for Seco.Common.RemotingTypes.RepositoryActionResult of the automation platform's repository service:
// the result codes that the repository service client (011) and the engine (005) read.
namespace Seco.Common.RemotingTypes
{
    public enum RepositoryActionResult
    {
        // The names of the WCF contract's WcfRepositoryActionResult, mapped by name in WcfServiceProxy.
        None = 0,
        Success = 1,
        Failed = 2,
        NotFound = 3,
        SkippedBecauseExistingItemIsBetter = 4,
        SkippedBecauseItemNotInScope = 5,
        NotCompatible = 6,
        UnauthorizedAccess = 7,
        // A file missing from the package: the engine reports it as "file not found in SECO" (ConflictingItemFound)
        // and "file not found in CoDeSys package" (IOException).
        ConflictingItemFound = 8,

        Ok = Success,
        ItemNotFound = NotFound,
        ManifestFileNotFound = ConflictingItemFound,
        FileNotFound = ConflictingItemFound,
        IOException = ConflictingItemFound,
        UnanticipatedError = Failed,
        CommonError = Failed,
        Exception = Failed
    }
}
