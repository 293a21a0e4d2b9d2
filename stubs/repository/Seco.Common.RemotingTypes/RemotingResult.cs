// Stand-in for Seco.Common.RemotingTypes.IRemotingResult / RemotingResult of the automation platform's repository
// service: the result of an install or uninstall, passed by value over .NET Remoting.
using System;

namespace Seco.Common.RemotingTypes
{
    public interface IRemotingResult
    {
        string DisplayName { get; }
        string DeviceID { get; }
    }

    [Serializable]
    public class RemotingResult : IRemotingResult
    {
        public RemotingResult()
        {
        }

        public RemotingResult(RepositoryActionResult repositoryActionResult, string displayName, string deviceID)
        {
            RepositoryActionResult = repositoryActionResult;
            DisplayName = displayName;
            DeviceID = deviceID;
        }

        public RemotingResult(Exception exception, string displayName, string deviceID)
            : this(RepositoryActionResult.Exception, displayName, deviceID)
        {
            Exception = exception;
        }

        public RepositoryActionResult RepositoryActionResult { get; set; }
        public string DisplayName { get; set; }
        public string DeviceID { get; set; }
        public Exception Exception { get; private set; }
    }
}
