using System;
using System.Collections.Generic;
using System.IO;
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;
using JaldeMex.RepositoryService.Client.InstallationItemHandlers;
using JaldeMex.RepositoryService.Client.PackageItemHandlers;
using IPackageItemHandler = JaldeMex.RepositoryService.Client.PackageItemHandlers.IPackageItemHandler;
using InstallationItem = JaldeMex.Installer.Manifest.SecoPackage.InstallationItem;

namespace JaldeMex.RepositoryService.Client
{
	/// <summary>
	/// Installs CDS package components. Device descriptions and libraries are delegated to
	/// BaseSecoHandler, and other components use this class's own handler factory.
	/// </summary>
	public class CDSPackageHandler : ICDSPackageHandler, IDisposable
	{
		#region private members

		private readonly ItemHandlerFactory _mItemHandlerFactory;
		/// <summary>
		/// Distinct LogicBuilder common paths whose plug-in cache is reset in Dispose, once per
		/// path however many plug-ins were handled.
		/// </summary>
		private readonly List<string> _mResetPlugInCacheList = new List<string>();
		private readonly IRepositoryServiceHandler _repositoryServiceHandler;
		private readonly IFileSystemManager _fileSystemManager;

		#endregion

		/// <summary>
		///   Public constructor.
		/// </summary>
		public CDSPackageHandler(IRepositoryServiceHandler repositoryServiceHandler)
		{
			_mItemHandlerFactory = new ItemHandlerFactory();
			_repositoryServiceHandler = repositoryServiceHandler;
			_fileSystemManager = new FileSystemManager();
		}

		/// <summary>
		///   Public constructor.
		/// </summary>
		public CDSPackageHandler(IRepositoryServiceHandler repositoryServiceHandler, IFileSystemManager fileSystemManager)
		{
			_mItemHandlerFactory = new ItemHandlerFactory();
			_repositoryServiceHandler = repositoryServiceHandler;
			_fileSystemManager = fileSystemManager;
		}

		/// <summary>
		///   Helper method to map JaldeMex.Installer.Manifest.CDSPackage.PackageComponentItem to
		///   JaldeMex.Installer.Manifest.SecoPackage.InstallationItem.
		/// </summary>
		/// <param name="component"> Package Component Item </param>
		/// <returns> Installation Item </returns>
		internal InstallationItem MapPackageComponentToInstallationItem(PackageComponentItem component)
		{
			// Returns null for any component that is not a device description or library. The
			// callers use null to choose their own handler path.
			InstallationItem item = null;
			if (component is PackageComponentItemsDeviceDescription)
			{
				var deviceComponent = component as PackageComponentItemsDeviceDescription;
				if (deviceComponent != null)
					item = new InstallationItem
					{
						ArtifactType = ArtifactType.DeviceDescription,
						DisplayName = deviceComponent.TypeName,
						UniqueId = deviceComponent.UniqueId,
						LocalPath = deviceComponent.Path
					};
			}
			else if (component is PackageComponentItemsLibrary)
			{
				var libraryComponent = component as PackageComponentItemsLibrary;
				if (libraryComponent != null)
					item = new InstallationItem
					{
						ArtifactType = ArtifactType.Library,
						DisplayName = libraryComponent.TypeName,
						UniqueId = libraryComponent.UniqueId,
						LocalPath = libraryComponent.Path
					};
			}

			return item;
		}

		/// <summary>
		///   Installs an item from an unpacked Package.
		/// </summary>
		/// <param name="unpackedPackageDirectoryPath"> The path to the unpacked Package. </param>
		/// <param name="targetConfiguration"> The name of the target (industrial) system where this/these component(s) will be installed. </param>
		/// <param name="itemToInstall"> PackageComponentItem to install. </param>
		/// <param name="package">
		///   Package can be used as an extra option. Make sure that there are no "Component"-elements
		///   inside.
		/// </param>
		/// <returns> RemotingResult of the operation. </returns>
		public RemotingResult InstallItem(
			string unpackedPackageDirectoryPath,
			TargetConfiguration targetConfiguration,
			PackageComponentItem itemToInstall,
			Package package)
		{
			RemotingResult result;

			var itemToSecoInstall = MapPackageComponentToInstallationItem(itemToInstall);

			if (itemToSecoInstall != null)
			{
				// BaseSecoHandler must be assigned before a device or library component is
				// installed. The manifest is passed as null.
				result = BaseSecoHandler.InstallItem(
					unpackedPackageDirectoryPath,
					targetConfiguration,
					itemToSecoInstall,
					null,
					_repositoryServiceHandler);
				// The mapped item's unique id is copied back after installation, so the caller's
				// component carries any id set during it.
				itemToInstall.UniqueId = itemToSecoInstall.UniqueId;
			}
			else
			{
				var installer = _mItemHandlerFactory.CreateHandler(
					itemToInstall,
					targetConfiguration,
					_fileSystemManager);

				// The target is recorded before the install runs, so its plug-in cache is reset on
				// Dispose even if this install fails.
				if (installer is PlugInItemHandler &&
				    !_mResetPlugInCacheList.Contains(targetConfiguration.GetLogicBuilderCommonPath()))
				{
					_mResetPlugInCacheList.Add(targetConfiguration.GetLogicBuilderCommonPath());
				}

				result = installer.Install(unpackedPackageDirectoryPath, package);
			}
			return result;
		}

		/// <summary>
		///   Uninstalls an item from an unpacked Package.
		/// </summary>
		/// <param name="targetConfiguration"> The name of the target (industrial) system where this/these component(s) is installed. </param>
		/// <param name="itemToUninstall"> PackageComponentItem to uninstall. </param>
		/// <param name="package">
		///   Package can be used as an extra option. Make sure that there are no "Component"-elements
		///   inside.
		/// </param>
		/// <returns> RemotingResult of the operation. </returns>
		public RemotingResult UninstallItem(
			TargetConfiguration targetConfiguration,
			PackageComponentItem itemToUninstall,
			Package package)
		{
			RemotingResult result;

			var itemToSecoUninstall = MapPackageComponentToInstallationItem(itemToUninstall);
			if (itemToSecoUninstall != null)
			{
				// As with install, BaseSecoHandler must be assigned before device and library
				// components are uninstalled.
				result = BaseSecoHandler.UninstallItem(targetConfiguration, itemToSecoUninstall, _repositoryServiceHandler);
			}
			else
			{
				var installer = _mItemHandlerFactory.CreateHandler(
					itemToUninstall,
					targetConfiguration,
					_fileSystemManager);

				if (installer is PlugInItemHandler &&
				    !_mResetPlugInCacheList.Contains(targetConfiguration.GetLogicBuilderCommonPath()))
				{
					_mResetPlugInCacheList.Add(targetConfiguration.GetLogicBuilderCommonPath());
				}

				result = installer.Uninstall(package);
			}
			return result;
		}

		public BaseSecoHandler BaseSecoHandler { get; set; }

		#region IDisposable Member

		public void Dispose()
		{
			// The SECO handler is disposed first, which deletes its queued cache files, and the
			// plug-in caches are reset afterwards.
			if (BaseSecoHandler != null)
			{
				BaseSecoHandler.Dispose();
			}
			foreach (var logicBuilderCommonPath in _mResetPlugInCacheList)
			{
				PlugInHandler.GetPlugInHandler(logicBuilderCommonPath).ResetPlugInCache();
			}
		}

		#endregion
	}
}
