/*
 * Starts or attaches to a separate repository service process and connects to it over IPC remoting
 * or a WCF proxy. StartUp loops until it can open the service's named mutex, launching the
 * executable if the mutex is missing and retrying every 100 ms; once a mutex is held,
 * RaiseRepositoryServicePresentEvent builds the client and releases waiters. When the launched
 * process exits, its Exited handler tears the connection down and asks RepositoryServiceLostEvent
 * subscribers, through RepositoryServiceLostEventArgs.Restart, whether to call StartUp again with
 * the stored product, version and paths. ShutDown kills the process without going through that
 * restart path.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Threading;
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.RepositoryService.Client.InstallationItemHandlers;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.RepositoryService.Client
{
    [Serializable]
    public sealed class RepositoryServiceTimeOutException : Exception
    {
        public RepositoryServiceTimeOutException()
        {
        }
    }

    public class RepositoryServicePresentEventArgs : EventArgs
    {
        public RepositoryServicePresentEventArgs()
        {
        }
    }

    public class RepositoryServiceLostEventArgs : EventArgs
    {
        public RepositoryServiceLostEventArgs(bool restart)
        {
            Restart = restart;
        }

        public bool Restart { get; set; }
    }

    /// <summary>
    /// Class for the connection to the repository service.
    /// </summary>
    public class RepositoryServiceHandler : IRepositoryServiceHandler
    {
         private IpcChannel IpcChannel;
         /// <summary>
         /// Chooses the WCF proxy over the IPC channel; it is replaced only in StartUp's branch
         /// that runs when product or version changes.
         /// </summary>
         private bool UseWcf;

        // Informations needed for reconnect in case service crashes
        string _product;
        Version _version;
        string _coDeSysPath;
        
        public event EventHandler<RepositoryServicePresentEventArgs> RepositoryServicePresentEvent;
        public event EventHandler<RepositoryServiceLostEventArgs> RepositoryServiceLostEvent;
        public IRepositoryService ServiceClient { get; set; }
        private Mutex RepositoryServiceProgramMutex { get; set; }
        private Mutex RepositoryServiceRepositoryServiceMutex { get; set; }
        private Process RepositoryServiceProcess { get; set; }
        /// <summary>
        /// Set by RaiseRepositoryServicePresentEvent and reset by ResetRepositoryHandlerItems;
        /// WaitForRepositoryServiceIsPresent blocks on it.
        /// </summary>
        private ManualResetEvent WaitForCodeSysIsPresent { get; set; }
        /// <summary>
        /// StartUp divides this by 1000 to get a retry count: with 300000 the limit is 300, so the
        /// failing attempt with loopCounter 301 rethrows after about 30 s of 100 ms sleeps.
        /// </summary>
        private int m_WaitForRepositoryServiceIsPresentTimeout = 300000;

        public int WaitForRepositoryServiceIsPresentTimeout
        {
            get { return m_WaitForRepositoryServiceIsPresentTimeout; }
            set { m_WaitForRepositoryServiceIsPresentTimeout = value; }
        }

        /// <summary>
        /// The WaitAll result is ignored; on timeout the method just returns the current
        /// RepositoryServiceIsPresent flag, which is false unless the event was raised meanwhile.
        /// </summary>
        public bool WaitForRepositoryServiceIsPresent(int Timeout)
        {
            WaitHandle[] waitHandles = new ManualResetEvent[] { WaitForCodeSysIsPresent };
            WaitHandle.WaitAll(waitHandles, Timeout);
            return RepositoryServiceIsPresent;
        }
        /// <summary>
        /// Creates a client only when none exists, then always marks the service present, signals
        /// waiters and notifies subscribers.
        /// </summary>
        internal void RaiseRepositoryServicePresentEvent()
        {
            if (ServiceClient == null)
            {
                if (UseWcf)
                {
                    try
                    {
                        // Construction failures are caught and leave ServiceClient null.
                        ServiceClient = new WcfServiceProxy("BasicHttpBinding_IWcfRepositoryService");
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // register client to server (once per process: another handler's channel is used again)
                    IpcChannel = ChannelServices.GetChannel("ipc") as IpcChannel;
                    // A channel named "ipc" registered earlier in this process is used again,
                    // since registering a second one with the same name would fail.
                    if (IpcChannel == null)
                    {
                        IpcChannel = new IpcChannel(RepositoryServiceChannel.Client);
                        ChannelServices.RegisterChannel(IpcChannel, false);
                    }

                    //receive reference 
                    ServiceClient =
                        (IRepositoryService)Activator.GetObject(
                            typeof(IRepositoryService),
                            String.Format("ipc://{0}/{1}",
                                                RepositoryServiceChannel.Server,
                                                RepositoryServiceChannel.Uri));


                    // register this client for event (once: a reconnect finds it registered)
                    if (!RemotingConfiguration.GetRegisteredWellKnownServiceTypes().Any(entry => entry.ObjectUri == "ServerMessageEvents"))
                    {
                        // Checked by URI so a reconnect does not register the singleton sink type
                        // twice in the same AppDomain.
                        RemotingConfiguration.RegisterWellKnownServiceType(typeof(RepositoryServiceMessageSink), "ServerMessageEvents", WellKnownObjectMode.Singleton);
                    }
                    RepositoryServiceMessageSink repositoryServiceMessageSink = new RepositoryServiceMessageSink();
                    try
                    {
                        // Failure to subscribe is ignored, so the connection proceeds without
                        // error message forwarding.
                        ServiceClient.Error_Message += new Error_Message(repositoryServiceMessageSink.Fire_Error_Message);
                    }
                    catch
                    {
                    }
                }
            }
            // The flag is set before the event is signalled, so released waiters read true.
            RepositoryServiceIsPresent = true;
            WaitForCodeSysIsPresent.Set();
            if (RepositoryServicePresentEvent != null)
            {
                // The sender is RepositoryServiceProcess, which stays null when this handler
                // attached to a service it did not launch.
                RepositoryServicePresentEvent(RepositoryServiceProcess, new RepositoryServicePresentEventArgs());
            }
        }

        /// <summary>
        /// Undoes a connection: clears the present flag and event and closes both mutex handles so
        /// StartUp's loops open them again. It then closes the WCF proxy or unregisters the IPC
        /// channel; any exception there is swallowed.
        /// </summary>
        internal void ResetRepositoryHandlerItems()
        {
            RepositoryServiceIsPresent = false;
            WaitForCodeSysIsPresent.Reset();
            if (RepositoryServiceRepositoryServiceMutex != null)
            {
                RepositoryServiceRepositoryServiceMutex.Close();
                RepositoryServiceRepositoryServiceMutex.Dispose();
                RepositoryServiceRepositoryServiceMutex = null;
            }
            if (RepositoryServiceProgramMutex != null)
            {
                RepositoryServiceProgramMutex.Close();
                RepositoryServiceProgramMutex.Dispose();
                RepositoryServiceProgramMutex = null;
            }
            try
            {
                if (UseWcf)
                {
                    if (ServiceClient != null)
                    {
                        ((WcfServiceProxy)ServiceClient).Close();
                    }
                }
                else
                {
                    if (IpcChannel != null)
                    {
                        // Unregistering the process-wide "ipc" channel makes the next connect
                        // create and register a new one.
                        ChannelServices.UnregisterChannel(IpcChannel);
                    }
                    IpcChannel = null;
                }
                ServiceClient = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restart starts false and any subscriber may set it; the value left after all handlers
        /// ran decides the restart. With no subscriber this returns false, so an exit never
        /// restarts.
        /// </summary>
        internal bool RaiseRepositoryServiceLostEvent()
        {
            ResetRepositoryHandlerItems();

            if (RepositoryServiceLostEvent != null)
            {
                RepositoryServiceLostEventArgs e = new RepositoryServiceLostEventArgs(false);

                RepositoryServiceLostEvent(RepositoryServiceProcess, e);

                return e.Restart;
            }

            return false;
        }

        public RepositoryServiceHandler()
        {
            WaitForCodeSysIsPresent = new ManualResetEvent(false);
        }

        /// <summary>
        /// A new delegate is built on each read; the -= in ShutDown still removes the one added in
        /// StartUp because delegates compare equal by target and method.
        /// </summary>
        private EventHandler repoProcessExitEventHandler 
        { 
            get
            {
                return new EventHandler (RepositoryServiceProcess_Exited);
            }
        }

        public bool RepositoryServiceIsPresent { get; private set; }

        string _repositoryServicePath = "";

        private void RepositoryServiceProcess_Exited(object sender, EventArgs e)
        {
            if (RaiseRepositoryServiceLostEvent())
            {
                // Product and version equal the stored pair here, so StartUp skips its reset
                // branch and relaunches with the stored path, CoDeSys path and transport.
                StartUp(_repositoryServicePath, _coDeSysPath, _product, _version, UseWcf);
            }
        }

        public void ShutDown()
        {
            // Only a process this handler launched and that is still running is touched; otherwise
            // the connection is left as is.
            if (RepositoryServiceProcess != null && !RepositoryServiceProcess.HasExited)
            {
                // Events are switched off and the handler removed before Kill, so the exit does
                // not trigger RaiseRepositoryServiceLostEvent or a restart.
                RepositoryServiceProcess.EnableRaisingEvents = false;
                RepositoryServiceProcess.Exited -= repoProcessExitEventHandler;
                RepositoryServiceProcess.Kill();

                RepositoryServiceProcess.WaitForExit();
                RepositoryServiceProcess.Dispose();
                RepositoryServiceProcess = null;
                ResetRepositoryHandlerItems();
            }
        }

        /// <summary>
        /// Stored settings change only when product or version differs from the stored pair;
        /// otherwise path, coDeSysPath and useWcf of this call are not stored. A held program mutex
        /// is first released through ShutDown.
        /// </summary>
        public void StartUp(string path, string coDeSysPath, string product = null, Version version = null, bool useWcf = false)
        {
            if (_product != product || _version != version)
            {
                if (RepositoryServiceProgramMutex != null)
                {
                    ShutDown();
                }
                _product = product;
                _version = version;
                _repositoryServicePath = path;
                _coDeSysPath = coDeSysPath;
                UseWcf = useWcf;
            }

            Process.GetCurrentProcess().EnableRaisingEvents = true;
            // Ends once a mutex handle is stored here, either at once when the service already
            // runs or on the pass after the inner loop below succeeded.
            while (RepositoryServiceProgramMutex == null)
            {
                try
                {
                    RepositoryServiceProgramMutex =
                        OpenRepositoryServiceMutex();
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    // Executable path is
                    // path\RepositoryService\coDeSysPath\Common\JaldeMex.RepositoryService.exe.
                    RepositoryServiceProcess = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = System.IO.Path.Combine(_repositoryServicePath, "RepositoryService", _coDeSysPath, "Common", "JaldeMex.RepositoryService.exe"),
                            UseShellExecute = false,
                            CreateNoWindow = true
                        }
                    };

                    //set environment variable ParentProcessPid, so that repository service can observe the current process
                    Environment.SetEnvironmentVariable("ParentProcessPid", Process.GetCurrentProcess().Id.ToString());

                    //set environment variable for getting exceptions from RepositoryService (setup-dll can't get it)
                    Environment.SetEnvironmentVariable("RepositoryServiceStartupExceptionProxy", "");

                    // Needed for Exited to be raised at all.
                    RepositoryServiceProcess.EnableRaisingEvents = true;
                    RepositoryServiceProcess.Exited += repoProcessExitEventHandler;
                    RepositoryServiceProcess.Start();
                    int loopCounter = 0;
                    // Polls until the freshly started service's mutex can be opened; this handle
                    // goes into the second property, so the outer loop opens another one
                    // afterwards.
                    while (RepositoryServiceRepositoryServiceMutex == null)
                    {
                        try
                        {
                            RepositoryServiceRepositoryServiceMutex =
                                OpenRepositoryServiceMutex();
                            // Blocks while another holder owns the mutex; the present event is
                            // raised while this handler owns it, then it is released.
                            RepositoryServiceRepositoryServiceMutex.WaitOne();
                            RaiseRepositoryServicePresentEvent();
                            RepositoryServiceRepositoryServiceMutex.ReleaseMutex();
                        }
                        catch
                        {
                            // Failures to open, wait or connect all land here and count against
                            // the same limit.
                            if (loopCounter > m_WaitForRepositoryServiceIsPresentTimeout / 1000)
                                throw;
                            Thread.Sleep(100);
                        }
                        loopCounter++;
                    }
                }
            }
            // Covers attaching to a service that was already running, where no present event was
            // raised yet.
            if (!RepositoryServiceIsPresent)
            {
                RaiseRepositoryServicePresentEvent();
            }
        }

        // Mono shares no named mutex between processes: there the service counts as present once its channel answers.
        private Mutex OpenRepositoryServiceMutex()
        {
            // Off Mono, OpenExisting throws WaitHandleCannotBeOpenedException when no such mutex
            // exists, which is what makes StartUp launch the process.
            if (Type.GetType("Mono.Runtime") == null)
            {
                return Mutex.OpenExisting(RepositoryServiceMutex.Name);
            }
            try
            {
                // Connects first, so subscribers are notified before the probe; a failing probe
                // resets everything and rethrows the same exception type StartUp treats as
                // "service absent".
                RaiseRepositoryServicePresentEvent();
                ServiceClient.IsLibraryInstalled(string.Empty, string.Empty);
                // The new unnamed mutex only marks success for StartUp's null checks.
                return new Mutex();
            }
            catch (Exception)
            {
                ResetRepositoryHandlerItems();
                throw new WaitHandleCannotBeOpenedException();
            }
        }
    }
}
