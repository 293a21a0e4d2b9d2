/*
 * Maps each manifest item to the handler that installs it. One overload switches on the
 * ArtifactType of a SECO installation item and gives each handler only the services it uses; for
 * example, only the types installed through the service get the repository service handler. The
 * other overload tests a CDS package component item against each component type in turn and casts
 * it to the first match. A type with no branch raises NotImplementedException instead of returning
 * null.
 */
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.RepositoryService.Client.PackageItemHandlers;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Manifest.CDSPackage;
using System;
using ArtifactType = JaldeMex.Installer.Manifest.SecoPackage.ArtifactType;

namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    internal sealed class ItemHandlerFactory
    {
        /// <summary>
        /// Each call builds a new handler bound to this item, so anything a handler writes back,
        /// such as UniqueId, lands on the item passed in here.
        /// </summary>
        internal IInstallationItemHandler CreateHandler(InstallationItem item, TargetConfiguration targetConfiguration, IRepositoryServiceHandler repositoryServiceHandler, IFileSystemManager fileSystemManager)
        {
            switch (item.ArtifactType)
            {
                case ArtifactType.DeviceDescription:
                    return new DeviceDescriptionItemHandler(item, targetConfiguration, repositoryServiceHandler, fileSystemManager);
                case ArtifactType.TemplateLib:
                    // Template libraries get a new TemplateInstallerWrapper, which forwards to the
                    // static template installer.
                    return new TemplateLibItemHandler(item, targetConfiguration, fileSystemManager, new TemplateInstallerWrapper());
                case ArtifactType.Firmware:
                    return new FirmwareItemHandler(item, targetConfiguration, fileSystemManager);
                case ArtifactType.Library:
                    return new LibraryItemHandler(item, targetConfiguration, repositoryServiceHandler, fileSystemManager);
                case ArtifactType.OnlineHelpFile:
                    return new OnlineHelpFileItemHandler(item,targetConfiguration, fileSystemManager);
                case ArtifactType.ProjectTemplate:
                    return new ProjectTemplateItemHandler(item, targetConfiguration, fileSystemManager);
                case ArtifactType.Example:
                    return new ExampleItemHandler(item, targetConfiguration, fileSystemManager);
                case ArtifactType.PublicDocument:
                    return new PublicDocumentItemHandler(item, targetConfiguration, fileSystemManager);
                // Both Edesign artifact types share one handler.
                case ArtifactType.EdesignRuleAssembly:
                case ArtifactType.EdesignModuleDescription:
                    return new EdesignItemHandler(item, targetConfiguration, repositoryServiceHandler, fileSystemManager);
                // The three Smart Template kinds share one handler, which switches on ArtifactType
                // again to choose the service call.
                case ArtifactType.SmartTemplatePlugin:
                case ArtifactType.SmartTemplateCommon:
                case ArtifactType.SmartTemplateModule:
                    return new SmartTemplateItemHandler(item, targetConfiguration, repositoryServiceHandler, fileSystemManager);
               // Any ArtifactType value not listed above ends here with NotImplementedException.
               default:
                    throw new NotImplementedException("unknown ArtifactType");

            }

        }

        /// <summary>
        /// The 'is' tests run in order and the first match wins. A null item matches none of them
        /// and reaches the NotImplementedException at the end.
        /// </summary>
        internal IPackageItemHandler CreateHandler(PackageComponentItem item, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager)
        {
            if (item is PackageComponentItemsPlugIn)
            {
                // Plug-in and external-call handlers get no file system manager.
                return new PlugInItemHandler((PackageComponentItemsPlugIn)item, targetConfiguration);
            }
            else if (item is PackageComponentItemsCommand)
            {
                return new CommandItemHandler((PackageComponentItemsCommand)item, targetConfiguration, fileSystemManager);
            }
            else if (item is PackageComponentItemsFile)
            {
                // Written with its namespace to pick the class in PackageItemHandlers, because
                // another FileItemHandler, the base of PublicDocumentItemHandler, can be reached
                // by name from this namespace.
                return new PackageItemHandlers.FileItemHandler((PackageComponentItemsFile)item, targetConfiguration, fileSystemManager);
            }
            else if (item is PackageComponentItemsFolder)
            {
                return new FolderItemHandler((PackageComponentItemsFolder)item, targetConfiguration, fileSystemManager);
            }
            else if (item is PackageComponentItemsExternalCall)
            {
                return new ExternalCallItemHandler((PackageComponentItemsExternalCall)item,targetConfiguration);
            }
            else if (item is PackageComponentItemsOnlineHelpFile)
            {
                // Also written with its namespace, because the unqualified
                // OnlineHelpFileItemHandler used in the other overload takes an InstallationItem.
                return new PackageItemHandlers.OnlineHelpFileItemHandler((PackageComponentItemsOnlineHelpFile)item, targetConfiguration, fileSystemManager);
            }

            throw new NotImplementedException("unknown PackageComponentItem");
        }
    }
}
