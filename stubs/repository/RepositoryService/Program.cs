// Stand-in for the automation platform's repository service program (JaldeMex.RepositoryService.exe): serves one
// Repository over .NET Remoting on the IPC port the client opens, and over WCF BasicHttpBinding at the address in
// its .config. It holds the service mutex while it runs and exits when the process named in ParentProcessPid ends.
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.ServiceModel;
using System.Threading;
using JaldeMex.RepositoryService.Wcf;
using Seco.Common.RemotingTypes;

namespace JaldeMex.RepositoryService
{
    internal static class Program
    {
        private static void Main()
        {
            using (var mutex = new Mutex(true, RepositoryServiceMutex.Name))
            {
                var repository = new Repository();
                var serverProvider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
                var properties = new Hashtable { ["portName"] = RepositoryServiceChannel.Server };
                ChannelServices.RegisterChannel(new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider), false);
                RemotingServices.Marshal(repository, RepositoryServiceChannel.Uri);

                var wcfHost = new ServiceHost(new WcfRepositoryService(repository));
                wcfHost.Open();
                Console.WriteLine("Repository service ready: ipc://{0}/{1}, {2}", RepositoryServiceChannel.Server, RepositoryServiceChannel.Uri, wcfHost.BaseAddresses.Count > 0 ? wcfHost.BaseAddresses[0].ToString() : "");
                mutex.ReleaseMutex();

                int parentId;
                if (int.TryParse(Environment.GetEnvironmentVariable("ParentProcessPid"), out parentId))
                {
                    while (IsRunning(parentId))
                    {
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                wcfHost.Close();
            }
        }

        private static bool IsRunning(int processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
