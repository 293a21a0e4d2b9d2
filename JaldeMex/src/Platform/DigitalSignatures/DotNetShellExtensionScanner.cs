using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;

namespace JaldeMex.Platform.DigitalSignatures
{
    /// <summary>
    /// Finds shell extension COM servers registered to run on .NET, and the assembly file each one
    /// loads.
    /// </summary>
    public class DotNetShellExtensionScanner
    {

        // Refs
        // - https://docs.microsoft.com/en-us/windows/win32/shell/context-menu-handlers
        // - https://docs.microsoft.com/en-us/windows/win32/shell/property-sheet-handlers
        private string[] PerUserASEP = new string[]
        {
            "Software\\Classes\\*\\ShellEx\\ContextMenuHandlers", // Context menu handlers (all file types)
            "Software\\Classes\\*\\ShellEx\\PropertySheetHandlers", // Property sheet handlers (all file types)
            "Software\\Classes\\AllFileSystemObjects\\ShellEx\\ContextMenuHandlers", // Context menu handlers (all file system objects)
            "Software\\Classes\\AllFileSystemObjects\\ShellEx\\DragDropHandlers", // Drag-and-drop handlers (all file system objects)
            "Software\\Classes\\AllFileSystemObjects\\ShellEx\\PropertySheetHandlers", // Property sheet handlers (all file system objects)
            "Software\\Classes\\Directory\\Background\\ShellEx\\ContextMenuHandlers", // Context menu handlers (folder background, shortcut)
            "Software\\Classes\\Directory\\ShellEx\\ContextMenuHandlers", // Context menu handlers (folder, shortcut)
            "Software\\Classes\\Directory\\Shellex\\CopyHookHandlers", // Copy hook handlers (file system folders)
            "Software\\Classes\\Directory\\Shellex\\DragDropHandlers", // Drag-and-drop handlers (file system folders)
            "Software\\Classes\\Directory\\Shellex\\PropertySheetHandlers", // Property sheet handlers (file system folders)
            "Software\\Classes\\Drive\\ShellEx\\ContextMenuHandlers", // Context menu handlers (disk drives)
            "Software\\Classes\\Folder\\Shellex\\ColumnHandlers", // Column handlers
            "Software\\Classes\\Folder\\ShellEx\\ContextMenuHandlers", // Context menu handlers (shell folders, shortcut)
            "Software\\Classes\\Folder\\ShellEx\\DragDropHandlers", // Drag-and-drop handlers (shell folders)
            "Software\\Classes\\Folder\\ShellEx\\ExtShellFolderViews", // Shell extension thumbnail view handlers (folders)
            "Software\\Classes\\Folder\\ShellEx\\PropertySheetHandlers", // Property sheet handlers (shell folders)
            "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers", // Icon overlay handlers
            "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellServiceObjects", // Shell service objects
            "Software\\Microsoft\\Windows\\CurrentVersion\\ShellServiceObjectDelayLoad" // Shell service objects that are loaded at startup 
        };

        // - https://docs.microsoft.com/en-us/windows/win32/shell/context-menu-handlers
        // - https://docs.microsoft.com/en-us/windows/win32/shell/property-sheet-handlers
        private string[] SystemWideASEP = new string[]
        {
            "Software\\Classes\\*\\ShellEx\\ContextMenuHandlers", // Context menu handlers (all file types)
            "Software\\Classes\\*\\ShellEx\\PropertySheetHandlers", // Property sheet handlers (all file types)
            "Software\\Classes\\AllFileSystemObjects\\ShellEx\\ContextMenuHandlers", // Context menu handlers (all file system objects)
            "Software\\Classes\\AllFileSystemObjects\\ShellEx\\DragDropHandlers", // Drag-and-drop handlers (all file system objects)
            "Software\\Classes\\AllFileSystemObjects\\ShellEx\\PropertySheetHandlers", // Property sheet handlers (all file system objects)
            "Software\\Classes\\Directory\\Background\\ShellEx\\ContextMenuHandlers", // Context menu handlers (folder background, shortcut)
            "Software\\Classes\\Directory\\ShellEx\\ContextMenuHandlers", // Context menu handlers (folder, shortcut)
            "Software\\Classes\\Directory\\Shellex\\CopyHookHandlers", // Copy hook handlers (file system folders)
            "Software\\Classes\\Directory\\Shellex\\DragDropHandlers", // Drag-and-drop handlers (file system folders)
            "Software\\Classes\\Directory\\Shellex\\PropertySheetHandlers", // Property sheet handlers (file system folders)
            "Software\\Classes\\Drive\\ShellEx\\ContextMenuHandlers", // Context menu handlers (disk drives)
            "Software\\Classes\\Folder\\Shellex\\ColumnHandlers", // Column handlers
            "Software\\Classes\\Folder\\ShellEx\\ContextMenuHandlers", // Context menu handlers (shell folders, shortcut)
            "Software\\Classes\\Folder\\ShellEx\\DragDropHandlers", // Drag-and-drop handlers (shell folders)
            "Software\\Classes\\Folder\\ShellEx\\ExtShellFolderViews", // Shell extension thumbnail view handlers (folders)
            "Software\\Classes\\Folder\\ShellEx\\PropertySheetHandlers", // Property sheet handlers (shell folders)
            "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\SharedTaskScheduler", // Shell extension scheduler
            "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellExecuteHooks", // Context menu handlers (SHELLEXECUTEINFO API)
            "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers", // Icon overlay handlers
            "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellServiceObjects", // Shell service objects
            "Software\\Microsoft\\Windows\\CurrentVersion\\ShellServiceObjectDelayLoad" // Shell service objects that are loaded at startup 
        };


        private static RegistryKey GetClsidRoot() 
        {
            // The CLSID root is opened read-only.
            return GetClassesRoot().OpenSubKey("CLSID", false);
        }

        private static RegistryKey GetClassesRoot()
        {
            // The view follows the process bitness, so the CLSIDs found are the ones this process
            // would see.
            return  RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        private static RegistryKey GetHKLMRoot()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        /// <summary>
        /// Searches the CLSID root for InProc COM servers that run .NET as the runtime. 
        /// An InProc COM Server is an operating system process that loads in a component and the OS runs it in that process instead of a separate process.
        /// </summary>
        public IEnumerable<ComServerConfig> Scan()
        {
            // GUIDs come from the per-user and machine-wide handler lists and from the Approved
            // list; only those with a .NET InProc server are kept.
            var clsids = GetShellExtensionGuids();
            return GetNetBasedShellExtensionInProcComServers(clsids);
        }


        /// <summary>
        /// Gets .NET based shell extension InProc COM Servers
        /// </summary>
        /// <param name="clsids">The clsids.</param>
        private IEnumerable<ComServerConfig> GetNetBasedShellExtensionInProcComServers(IEnumerable<string> clsids)
        {
            var result = new List<ComServerConfig>();

            var CLSIDRoot = GetClsidRoot();

            foreach (var clsid in clsids.Distinct())
            {
                var CLSIDRootLookup = CLSIDRoot.OpenSubKey(clsid, false);

                // A CLSID with no registration under the CLSID root is skipped.
                if (CLSIDRootLookup != null)
                {
                    // The default value of the CLSID key is taken as the ProgId; a CLSID without
                    // one is skipped.
                    var ProgId = CLSIDRootLookup.GetValue(string.Empty);

                    if (ProgId != null)
                    {
                        var CLSIDLookupProgram = CLSIDRootLookup.OpenSubKey("InprocServer32", false);

                        if (CLSIDLookupProgram != null)
                        {
                            var DLLNameValue = CLSIDLookupProgram.GetValue("");

                            // Only servers whose InprocServer32 default value equals Mscoree.dll,
                            // ignoring case, count as .NET based.
                            if (DLLNameValue != null && "Mscoree.dll".Equals(DLLNameValue.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                // CodeBase holds the assembly location as a URI; a server without
                                // it is skipped.
                                var CodeBaseValue = CLSIDLookupProgram.GetValue("CodeBase");
                                if (CodeBaseValue != null)
                                {

                                    var uri = new Uri(CodeBaseValue.ToString());
                                    // Only file URIs that point to an existing file are reported;
                                    // LocalPath turns the URI into a file system path.
                                    if (uri.IsFile && File.Exists(uri.LocalPath))
                                    {
                                        var comServer = new ComServerConfig() { ProgId = ProgId.ToString(), CLSID = clsid, AssemblyFile = uri.LocalPath };

                                        // Entries with the same CLSID and assembly file, ignoring
                                        // case, are dropped. The Distinct above compares
                                        // case-sensitively, so this also catches a CLSID written
                                        // in another casing.
                                        if (!result.Any(l => l.CLSID.Equals(comServer.CLSID, StringComparison.InvariantCultureIgnoreCase) && l.AssemblyFile.Equals(comServer.AssemblyFile, StringComparison.InvariantCultureIgnoreCase)))
                                        {
                                            result.Add(comServer);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// One .NET shell extension: its ProgId, its CLSID and the assembly file taken from
        /// CodeBase.
        /// </summary>
        public class ComServerConfig
        {
            public string ProgId { get; set; }
            public string CLSID { get; set; }
            public string AssemblyFile { get; set; }
        }


        /// <summary>
        /// Yields CLSIDs lazily. The same CLSID can appear many times across the lists, so callers
        /// remove duplicates.
        /// </summary>
        private IEnumerable<string> GetShellExtensionGuids()
        {
            // Per-user paths are read under the current user hive, machine-wide ones under HKLM in
            // the process's view.
            foreach (var aseq in PerUserASEP.Select(p => new { Root = Registry.CurrentUser, Path = p }).Concat(SystemWideASEP.Select(p => new { Root = GetHKLMRoot(), Path = p })))
            {
                // A handler key that does not exist is skipped.
                var shellExtensions = aseq.Root.OpenSubKey(aseq.Path, false);
                if (shellExtensions is null)
                {
                    continue;
                }
                // The CLSID is taken from the default value of each handler subkey; a subkey
                // without one is skipped.
                foreach (var CLSID in shellExtensions.GetSubKeyNames())
                {
                    var subKey = shellExtensions.OpenSubKey(CLSID, false);
                    if (subKey != null)
                    {
                        var val = subKey.GetValue(string.Empty);
                        if (val != null)
                        {
                            var clsid = val.ToString();
                            yield return clsid;
                        }
                    }
                }
            }

            // Approved extensions are listed as value names, not as subkeys.
            var approved = GetHKLMRoot().OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Shell Extensions\Approved", false);
            if (approved != null)
            {
                // Approved shell extensions
                var valueNames = approved.GetValueNames();
                foreach (var valueName in valueNames)
                {
                    // Value names that do not parse as a GUID are skipped; a name that parses is
                    // yielded as written, for example in braced form.
                    var result = Guid.TryParse(valueName, out Guid g);
                    if (result)
                    {
                        yield return valueName;
                    }
                }
            }
        }

    }
}
