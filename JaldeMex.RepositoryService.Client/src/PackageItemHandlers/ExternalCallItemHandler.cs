/*
 * Runs an external program described by the package item, one call for install and one for
 * uninstall. executeExternalCall expands placeholders in the program path and arguments, sets any
 * extra environment variables, starts the process without a shell and waits for it to end. It then
 * looks up the exit code among the item's Exit entries, and handleExit turns a matching entry
 * marked as an error into an exception. Failures are therefore reported by throwing, and every
 * completed call returns Ok.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Manifest.CDSPackage;

namespace JaldeMex.RepositoryService.Client.PackageItemHandlers
{
    internal class ExternalCallItemHandler : IOItemHandler, IPackageItemHandler
    {
        /// <summary>
        /// Holds both the Installation and the Uninstallation call; either may be null.
        /// </summary>
        private readonly PackageComponentItemsExternalCall externalCallItem;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public ExternalCallItemHandler(PackageComponentItemsExternalCall externalCallItem, TargetConfiguration targetConfiguration):
            base(targetConfiguration)
        {
            if (externalCallItem == null) throw new ArgumentNullException("externalCallItem", "externalCallItem is null.");
            this.externalCallItem = externalCallItem;
        }

        /// <summary>Handles one call of an external program.</summary>
        /// <param name="package">Extended packag information.</param>
        /// <param name="externalCall">External call information.</param>
        /// <param name="workingDirectory">Defines the working directory for the external call. </param>
        /// <returns>Remoting result.</returns>
        private RemotingResult executeExternalCall(Package package, ExternalCall externalCall, string workingDirectory = null)
        {
            // A null call runs nothing and still yields Ok.
            if (externalCall != null)
            {
                var process = new ProcessStartInfo(ExpandEnvironmentVariables(externalCall.FileName));
                if (!string.IsNullOrEmpty(externalCall.Arguments))
                {
                    process.Arguments = ExpandEnvironmentVariables(externalCall.Arguments);
                }
                // Install passes the temporary directory holding the extracted package; Uninstall
                // passes null.
                process.WorkingDirectory = workingDirectory;
                
                process.CreateNoWindow = externalCall.CreateNoWindow2;

                if (externalCall.EnvironmentVariable != null)
                {
                    foreach (ExternalCallEnvironmentVariable variable in externalCall.EnvironmentVariable)
                    {
                        process.EnvironmentVariables[variable.Name] = variable.Value;
                    }
                }
                process.ErrorDialog = false;
                // UseShellExecute must be false for the EnvironmentVariables set above to reach
                // the process; with ErrorDialog off, no dialog appears when the program cannot
                // start.
                process.UseShellExecute = false;

        	    Process startedProcess = Process.Start(process);
                // Blocks until the program ends, with no timeout.
                startedProcess.WaitForExit();

                // Check return code
                if (externalCall.Exit != null)
                {
                    // Exit codes are matched as strings, so exit code 3 matches an entry with Code
                    // "3". Only when nothing matches is the first entry with an empty Code used as
                    // a catch-all; with neither, the exit code is ignored.
                    ExternalCallExit exit = externalCall.Exit.FirstOrDefault(e => e.Code == startedProcess.ExitCode.ToString());
                    if (exit != null)
                    {
                        handleExit(package, exit, startedProcess);
                    }
                    else
                    {
                        // Try to find a generic exit
                        exit = externalCall.Exit.FirstOrDefault(e => String.IsNullOrEmpty(e.Code));
                        if (exit != null)
                        {
                            handleExit(package, exit, startedProcess);
                        }
                    }
                }
            }  
            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }

        private static void handleExit(Package package, ExternalCallExit exit, Process process)
        {
            // Entries not marked as errors do nothing. The message is resolved in the two-letter
            // language of Messages.Culture, or of the current UI culture when that is null, for
            // example "de". An empty result falls back to a text built from the program, its
            // arguments and the exit code.
            if (exit.IsError2)
            {
                string message = package.ResolveStringReference(exit.Message, (Messages.Culture ?? System.Globalization.CultureInfo.CurrentUICulture).TwoLetterISOLanguageName);
                if (string.IsNullOrEmpty(message))
                {
                    message = string.Format(Messages.ExternalCallHasExited, process.StartInfo.FileName, process.StartInfo.Arguments, process.ExitCode);
                }
                throw new Exception(message);
            }
        }

        /// <summary>Calls an external program to install itself.</summary>
        /// <param name="tempDirPath">Path to the temporary directory.</param>
        /// <param name="package">Extended packag information.</param>
        /// <returns>Remoting result.</returns>
        public RemotingResult Install(string tempDirPath, Package package)
        {
            return executeExternalCall(package, externalCallItem.Installation, tempDirPath);
        }

        /// <summary>Calls an external program to uninstall itself.</summary>
        /// <param name="package">Extended packag information.</param>
        /// <returns>Remoting result.</returns>
        public RemotingResult Uninstall(Package package)
        {
            return executeExternalCall(package, externalCallItem.Uninstallation);
        }
    } // ExternalCallItemHandler
} // JaldeMex.RepositoryService.Client.PackageItemHandlers
