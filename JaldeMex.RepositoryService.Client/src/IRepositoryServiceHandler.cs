/*
 * Contract for reaching the repository service: StartUp takes the paths, an optional product and
 * version, and a transport switch, and callers can wait for the service within a timeout.
 */
using System;
using Seco.Common.RemotingTypes;

namespace JaldeMex.RepositoryService.Client
{
    /// <summary>
    /// Connection to the repository service.
    /// </summary>
    public interface IRepositoryServiceHandler
    {
        IRepositoryService ServiceClient { get; }

        int WaitForRepositoryServiceIsPresentTimeout { get; set; }

        bool WaitForRepositoryServiceIsPresent(int Timeout);

        void StartUp(string path, string coDeSysPath, string product = null, Version version = null, bool useWcf = false);
    }
}
