// Stand-in for the repositories of the automation platform's repository service. Each target repository path is a
// folder holding the installed files (one subfolder per kind) and an index, "repository.index", with one line per
// item: kind, id, display name, device id and the stored file. Libraries, smart templates and eDesign items are
// known by their display name, device descriptions by their device id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Seco.Common.RemotingTypes;

namespace JaldeMex.RepositoryService
{
    internal sealed class Repository : MarshalByRefObject, IRepositoryService
    {
        private const string IndexFileName = "repository.index";

        public event Error_Message Error_Message;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public IRemotingResult InstallLibrary(string filePath, string targetRepositoryPath) => Install("Library", filePath, targetRepositoryPath);
        public IRemotingResult UninstallLibrary(string libraryId, string targetRepositoryPath) => Uninstall("Library", libraryId, targetRepositoryPath);
        public bool IsLibraryInstalled(string libraryId, string targetRepositoryPath) => Find("Library", libraryId, targetRepositoryPath) != null;

        public IRemotingResult InstallDeviceDescription(string filePath, string targetRepositoryPath) => Install("DeviceDescription", filePath, targetRepositoryPath);
        public IRemotingResult UninstallDeviceDescription(string deviceId, string targetRepositoryPath) => Uninstall("DeviceDescription", deviceId, targetRepositoryPath);
        public bool IsDeviceDescriptionInstalled(string deviceId, string targetRepositoryPath) => Find("DeviceDescription", deviceId, targetRepositoryPath) != null;

        public IRemotingResult InstallEdesignRuleAssembly(string filePath, string targetRepositoryPath) => Install("EdesignRuleAssembly", filePath, targetRepositoryPath);
        public IRemotingResult UninstallEdesignRuleAssembly(string displayName, string targetRepositoryPath) => Uninstall("EdesignRuleAssembly", displayName, targetRepositoryPath);
        public bool IsEdesignRuleAssemblyInstalled(string displayName, string targetRepositoryPath) => Find("EdesignRuleAssembly", displayName, targetRepositoryPath) != null;

        public IRemotingResult InstallEdesignModuleDescription(string filePath, string targetRepositoryPath) => Install("EdesignModuleDescription", filePath, targetRepositoryPath);
        public IRemotingResult UninstallEdesignModuleDescription(string displayName, string targetRepositoryPath) => Uninstall("EdesignModuleDescription", displayName, targetRepositoryPath);
        public bool IsEdesignModuleDescriptionInstalled(string displayName, string targetRepositoryPath) => Find("EdesignModuleDescription", displayName, targetRepositoryPath) != null;

        public IRemotingResult InstallSmartTemplateModule(string filePath, string targetRepositoryPath) => Install("SmartTemplateModule", filePath, targetRepositoryPath);
        public IRemotingResult UninstallSmartTemplateModule(string displayName, string targetRepositoryPath) => Uninstall("SmartTemplateModule", displayName, targetRepositoryPath);
        public bool IsSmartTemplateModuleInstalled(string displayName, string targetRepositoryPath) => Find("SmartTemplateModule", displayName, targetRepositoryPath) != null;

        public IRemotingResult InstallSmartTemplatePlugin(string filePath, string targetRepositoryPath) => Install("SmartTemplatePlugin", filePath, targetRepositoryPath);
        public IRemotingResult UninstallSmartTemplatePlugin(string displayName, string targetRepositoryPath) => Uninstall("SmartTemplatePlugin", displayName, targetRepositoryPath);
        public bool IsSmartTemplatePluginInstalled(string displayName, string targetRepositoryPath) => Find("SmartTemplatePlugin", displayName, targetRepositoryPath) != null;

        public IRemotingResult InstallSmartTemplateCommon(string filePath, string targetRepositoryPath) => Install("SmartTemplateCommon", filePath, targetRepositoryPath);
        public IRemotingResult UninstallSmartTemplateCommon(string displayName, string targetRepositoryPath) => Uninstall("SmartTemplateCommon", displayName, targetRepositoryPath);
        public bool IsSmartTemplateCommonInstalled(string displayName, string targetRepositoryPath) => Find("SmartTemplateCommon", displayName, targetRepositoryPath) != null;

        internal RemotingResult Install(string kind, string filePath, string targetRepositoryPath)
        {
            lock (this)
            {
                try
                {
                    if (!File.Exists(filePath))
                    {
                        Report("File not found: " + filePath);
                        return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
                    }

                    string displayName, deviceId;
                    Identify(kind, filePath, out displayName, out deviceId);
                    string id = kind == "DeviceDescription" ? deviceId : displayName;
                    string storedFile = Path.Combine(kind, Path.GetFileName(filePath));
                    Directory.CreateDirectory(Path.Combine(targetRepositoryPath, kind));
                    File.Copy(filePath, Path.Combine(targetRepositoryPath, storedFile), true);

                    var index = ReadIndex(targetRepositoryPath).Where(entry => !(entry[0] == kind && entry[1] == id)).ToList();
                    index.Add(new[] { kind, id, displayName, deviceId, storedFile });
                    WriteIndex(targetRepositoryPath, index);
                    return new RemotingResult(RepositoryActionResult.Success, displayName, deviceId);
                }
                catch (Exception ex)
                {
                    return new RemotingResult(ex, string.Empty, string.Empty);
                }
            }
        }

        internal RemotingResult Uninstall(string kind, string id, string targetRepositoryPath)
        {
            lock (this)
            {
                try
                {
                    var entry = Find(kind, id, targetRepositoryPath);
                    if (entry == null)
                    {
                        return new RemotingResult(RepositoryActionResult.ItemNotFound, string.Empty, string.Empty);
                    }

                    File.Delete(Path.Combine(targetRepositoryPath, entry[4]));
                    WriteIndex(targetRepositoryPath, ReadIndex(targetRepositoryPath).Where(other => !other.SequenceEqual(entry)).ToList());
                    return new RemotingResult(RepositoryActionResult.Success, entry[2], entry[3]);
                }
                catch (Exception ex)
                {
                    return new RemotingResult(ex, string.Empty, string.Empty);
                }
            }
        }

        // A client that has gone away no longer gets messages.
        private void Report(string message)
        {
            foreach (Error_Message handler in Error_Message?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    handler(message);
                }
                catch (Exception)
                {
                    Error_Message -= handler;
                }
            }
        }

        // An id is the item's id, or (as the client passes it when uninstalling a smart template) the path of its file.
        private string[] Find(string kind, string id, string targetRepositoryPath)
        {
            lock (this)
            {
                return ReadIndex(targetRepositoryPath).FirstOrDefault(entry => entry[0] == kind
                    && (entry[1] == id || (Path.IsPathRooted(id) && string.Equals(Path.GetFileName(id), Path.GetFileName(entry[4]), StringComparison.OrdinalIgnoreCase))));
            }
        }

        // A device description's id is "Type Id Version" of its DeviceIdentification, its name that of its DeviceInfo;
        // a smart template module is named "Title, Version (Vendor)" from its ModuleIdentification; else the file name.
        private static void Identify(string kind, string filePath, out string displayName, out string deviceId)
        {
            displayName = Path.GetFileNameWithoutExtension(filePath);
            deviceId = string.Empty;
            var document = new XmlDocument();
            try
            {
                document.Load(filePath);
            }
            catch (XmlException)
            {
                document = null;
            }

            if (kind == "DeviceDescription")
            {
                var identification = ElementText(document, "DeviceIdentification", "Type", "Id", "Version");
                deviceId = identification != null ? string.Join(" ", identification) : displayName;
                displayName = ElementText(document, "DeviceInfo", "Name")?[0] ?? displayName;
            }
            else if (kind == "SmartTemplateModule")
            {
                var identification = ElementText(document, "ModuleIdentification", "Title", "Version", "Vendor");
                if (identification != null)
                {
                    displayName = string.Format("{0}, {1} ({2})", identification[0], identification[1], identification[2]);
                }
            }
        }

        private static string[] ElementText(XmlDocument document, string parent, params string[] children)
        {
            var parentElement = document?.GetElementsByTagName(parent, "*").OfType<XmlElement>().FirstOrDefault();
            var texts = children.Select(child => parentElement?.GetElementsByTagName(child, "*").OfType<XmlElement>().FirstOrDefault()?.InnerText.Trim()).ToArray();
            return texts.All(text => text != null) ? texts : null;
        }

        private static List<string[]> ReadIndex(string targetRepositoryPath)
        {
            string indexFile = Path.Combine(targetRepositoryPath, IndexFileName);
            return File.Exists(indexFile) ? File.ReadAllLines(indexFile).Select(line => line.Split('\t')).ToList() : new List<string[]>();
        }

        private static void WriteIndex(string targetRepositoryPath, List<string[]> index)
        {
            File.WriteAllLines(Path.Combine(targetRepositoryPath, IndexFileName), index.Select(entry => string.Join("\t", entry)));
        }
    }
}
