using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.RepositoryService.Client
{
	/// <summary>
	/// Installs SECO items and, depending on the item type, queues cache files for deletion. The
	/// queued files are deleted only when this handler is disposed, not after each install.
	/// </summary>
	public sealed class BaseSecoHandler : IDisposable
	{
		/// <summary>
		/// One list is shared by every install and uninstall during this handler's lifetime, and
		/// duplicate paths collapse to one entry.
		/// </summary>
		internal readonly CachesFileInfosToDelete cachesFileInfosToDelete;
		internal readonly InstallationItemHandlers.ItemHandlerFactory itemHandlerFactory;
		private IFileSystemManager _fileSystemManager;

		internal readonly InstallationItemFinder installationItemSeeker;

		public BaseSecoHandler()
		{
			cachesFileInfosToDelete = new CachesFileInfosToDelete();
			installationItemSeeker = new InstallationItemFinder();
			itemHandlerFactory = new InstallationItemHandlers.ItemHandlerFactory(); 
			_fileSystemManager = new FileSystemManager();
		}

		/// <summary>
		/// Same as the default constructor, except the supplied file system is used for the
		/// online-help scan and passed to every item handler.
		/// </summary>
		public BaseSecoHandler(IFileSystemManager fileSystemManager)
		{
			cachesFileInfosToDelete = new CachesFileInfosToDelete();
			installationItemSeeker = new InstallationItemFinder();
			itemHandlerFactory = new InstallationItemHandlers.ItemHandlerFactory();
			_fileSystemManager = fileSystemManager;
		}

		/// <summary>
		///   Discovers all installable items inside the unpacked SECO directory according to the special directory structure that
		///   applies to the SECO format.
		/// </summary>
		/// <param name="unpackedSecoDirectoryPath"> The unpacked seco directory path. </param>
		/// <returns> The installation items found on the disc. </returns>
		public InstallationItems DiscoverItems(string unpackedSecoDirectoryPath)
		{
			return installationItemSeeker.FindCandidates(unpackedSecoDirectoryPath);
		}

		/// <summary>
		///   Installs an item from an unpacked SECO-type package.
		/// </summary>
		/// <param name="unpackedSecoDirectoryPath"> The path to the unpacked SECO. </param>
		/// <param name="targetConfiguration"> The name of the target (industrial) system where this/these component(s) will be installed. </param>
		/// <param name="itemToInstall"> InstallationItem to install. </param>
		/// <param name="manifest">
		///   Manifest can be used as an extra option. Make sure that there are no "Add Plugin"-elements
		///   inside.
		/// </param>
		/// <param name="repositoryServiceHandler"> The repository service handler. </param>
		/// <returns> RemotingResult of the operation. </returns>
		public RemotingResult InstallItem(
			string unpackedSecoDirectoryPath,
			TargetConfiguration targetConfiguration,
			InstallationItem itemToInstall,
			XmlDocument manifest,
			IRepositoryServiceHandler repositoryServiceHandler)
		{
			switch (itemToInstall.ArtifactType)
			{
				case ArtifactType.DeviceDescription:
					// The cache is queued before the item handler runs, so it is removed on
					// Dispose even if the install fails.
					cachesFileInfosToDelete.Add(
						new FileInfo(
							Path.Combine(
								SpecialFolders.getProductSharedSettingsPath(targetConfiguration.ProductName).FullName,
								targetConfiguration.GetVersionDirectoryName(),
								@"Devices/devicecache.xml")));
					break;
				case ArtifactType.Library:
					cachesFileInfosToDelete.Add(
						new FileInfo(
							 Path.Combine(
								SpecialFolders.getProductSharedSettingsPath(targetConfiguration.ProductName).FullName,
								targetConfiguration.GetVersionDirectoryName(),
								@"Managed Libraries/cache")));
					break;
				case ArtifactType.OnlineHelpFile:
					// The help target is the name of the item's parent folder. For LocalPath
					// x/en/help.chm it is "en".
					var onlineHelpTarget = Path.GetDirectoryName(itemToInstall.LocalPath);
					onlineHelpTarget = Path.GetFileName(onlineHelpTarget);
					var pathLangXXX = Path.Combine(
						SpecialFolders.SoMachineInstallationPath.FullName,
						targetConfiguration.GetVersionDirectoryName(),
						@"OnlineHelp",
						onlineHelpTarget);

					// Reset the OnlineHelp
					if (_fileSystemManager.DirectoryExists(pathLangXXX))
					{
						// Files are enumerated now, not at Dispose, so .chw files created later in
						// this folder are not queued. Only the top level is searched.
						foreach(var file in _fileSystemManager.DirectoryEnumerateFiles(pathLangXXX, "*.chw", SearchOption.TopDirectoryOnly))
						{
							cachesFileInfosToDelete.Add(new FileInfo(file));
						}
					}
					break;
			}

			var handler = itemHandlerFactory.CreateHandler(itemToInstall, targetConfiguration, repositoryServiceHandler,_fileSystemManager);

			return handler.Install(unpackedSecoDirectoryPath, manifest);
		}

		/// <summary>
		///   Uninstalls an item from an unpacked SECO-type package.
		/// </summary>
		/// <param name="targetConfiguration"> The name of the target (industrial) system where this/these component(s) will be installed. </param>
		/// <param name="itemToUninstall"> Item to uninstall. </param>
		/// <param name="repositoryServiceHandler"> The repository service handler. </param>
		/// <returns> RemotingResult of the operation. </returns>
		public RemotingResult UninstallItem(
			TargetConfiguration targetConfiguration,
			InstallationItem itemToUninstall,
			IRepositoryServiceHandler repositoryServiceHandler)
		{
			// Mirrors InstallItem, so uninstalling queues the same caches for deletion.
			switch (itemToUninstall.ArtifactType)
			{
                case ArtifactType.DeviceDescription:
					cachesFileInfosToDelete.Add(
						new FileInfo(
							Path.Combine(
								SpecialFolders.getProductSharedSettingsPath(targetConfiguration.ProductName).FullName,
								targetConfiguration.GetVersionDirectoryName(),
								@"Devices/devicecache.xml")));
					break;
				case ArtifactType.Library:
					cachesFileInfosToDelete.Add(
						new FileInfo(
							 Path.Combine(
								SpecialFolders.getProductSharedSettingsPath(targetConfiguration.ProductName).FullName,
								targetConfiguration.GetVersionDirectoryName(),
								@"Managed Libraries/cache")));
					break;
				case ArtifactType.OnlineHelpFile:
					var onlineHelpTarget = Path.GetDirectoryName(itemToUninstall.LocalPath);
					onlineHelpTarget = Path.GetFileName(onlineHelpTarget);
					var pathLangXXX = Path.Combine(
						SpecialFolders.SoMachineInstallationPath.FullName,
						targetConfiguration.GetVersionDirectoryName(),
						@"OnlineHelp",
						onlineHelpTarget);

					// Reset the OnlineHelp
					if (_fileSystemManager.DirectoryExists(pathLangXXX))
					{
						foreach (var file in _fileSystemManager.DirectoryEnumerateFiles(pathLangXXX, "*.chw", SearchOption.TopDirectoryOnly))
						{
							cachesFileInfosToDelete.Add(new FileInfo(file));
						}
					}

					break;
			}

			var handler = itemHandlerFactory.CreateHandler(itemToUninstall, targetConfiguration,repositoryServiceHandler,_fileSystemManager);

			return handler.Uninstall();
		}

		/// <summary>
		///   Checks how an item could be installed in a target configuration
		/// </summary>
		/// <param name="targetConfiguration"> The target configuration. </param>
		/// <param name="item"> The installation item. </param>
		/// <param name="repositoryServiceHandler"> The repository service handler. </param>
		/// <returns> ItemAvailability </returns>
		public ItemAvailability GetItemAvailabilityForTargetConfiguration(
			TargetConfiguration targetConfiguration,
			InstallationItem item,
			IRepositoryServiceHandler repositoryServiceHandler)
		{
			var handler = itemHandlerFactory.CreateHandler(
				item,
				targetConfiguration,
				repositoryServiceHandler,_fileSystemManager);

			return handler.CheckAvailability();
		}

		#region IDisposable members

		public void Dispose()
		{
			cachesFileInfosToDelete.Dispose();
		}

		#endregion
	}

	/// <summary>
	/// A case-insensitive set of files that are deleted together on Dispose. A file missing at that
	/// time is skipped.
	/// </summary>
	internal sealed class CachesFileInfosToDelete : IEnumerable<FileInfo>, IDisposable
	{
		internal readonly List<FileInfo> cacheFileInfosToDelete;

		public CachesFileInfosToDelete()
		{
			cacheFileInfosToDelete = new List<FileInfo>();
		}

		public void Add(FileInfo fileInfoToCache)
		{
			if (fileInfoToCache == null)
			{
				throw new ArgumentNullException("fileInfoToCache", "fileInfoToCache is null.");
			}

			foreach (var fileInfo in cacheFileInfosToDelete)
			{
				// This is a linear scan, so each Add costs O(n). Names that differ only in case
				// count as one file.
				if (fileInfo.FullName.Equals(fileInfoToCache.FullName, StringComparison.OrdinalIgnoreCase))
				{
					// Already contains a file info with the same name
					return;
				}
			}

			cacheFileInfosToDelete.Add(fileInfoToCache);
		}

		public void Delete()
		{
			foreach (var fileInfoToDelete in cacheFileInfosToDelete)
			{
				// FileInfo caches its state from first access. Refresh makes Exists reflect the
				// file as it is now, since installs may have created or removed it after Add.
				fileInfoToDelete.Refresh();
				if (fileInfoToDelete.Exists)
				{
					fileInfoToDelete.Delete();
				}
			}
		}

		#region IEnumerable<FileInfo> members

		public IEnumerator<FileInfo> GetEnumerator()
		{
			return cacheFileInfosToDelete.GetEnumerator();
		}

		#endregion

		#region IEnumerable members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDisposable members

		public void Dispose()
		{
			Delete();
			// Clearing after deletion makes a second Dispose a no-op. An exception during Delete
			// leaves the list unchanged.
			cacheFileInfosToDelete.Clear();
		}

		#endregion
	}
}
