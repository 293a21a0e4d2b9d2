using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace JaldeMex.Installer.Tests
{
    /// <summary>
    /// The installer keeps machine-wide state (database and data folder, server configuration file, help and log folders).
    /// A test run that uses it holds this lock, a port of 127.0.0.1, until its process ends, so that runs from several
    /// checkouts on one machine take turns.
    /// </summary>
    internal static class MachineStateLock
    {
        private static TcpListener _lock;

        internal static void Acquire()
        {
            while (_lock == null)
            {
                try
                {
                    var listener = new TcpListener(IPAddress.Loopback, 47613);
                    listener.Start();
                    _lock = listener;
                }
                catch (SocketException)
                {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
