// Stand-in for the connection types of Seco.Common.RemotingTypes (the automation platform's repository service):
// the IPC port names and object URI, the name of the mutex the service holds while it runs, and the client's
// sink for the service's messages.
using System;

namespace Seco.Common.RemotingTypes
{
    public static class RepositoryServiceChannel
    {
        public const string Client = "JaldeMexRepositoryServiceClient";
        public const string Server = "JaldeMexRepositoryService";
        public const string Uri = "RepositoryService";
    }

    public static class RepositoryServiceMutex
    {
        public const string Name = "JaldeMexRepositoryServiceMutex";
    }

    public class RepositoryServiceServerMessageSink : MarshalByRefObject
    {
        public event Error_Message Error_Message;

        public void Fire_Error_Message(string stMessage)
        {
            Error_Message?.Invoke(stMessage);
        }
    }
}
