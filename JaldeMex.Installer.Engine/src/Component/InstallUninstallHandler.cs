/*
 * Installs, repairs and uninstalls the components of a product. For each component it picks one of
 * three handlers: an MSI-based handler, a copy-paste handler, or a basic handler that needs a
 * running repository service. StartInstallation and StartReparation walk their lists on a
 * background task that the caller blocks on. For each component they wait for the download or
 * extraction, check the SHA-256 checksum, raise action events, and retry a failed component once
 * after deleting its unpacked folder and extracting it again. Uninstallation runs on the calling
 * thread and then updates the database and version records. CancelAction and PauseAction are
 * polled between steps, and the MSI progress handler sets retry flags that InstallSingleComponent
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using JaldeMex.Installer.Compression;
using JaldeMex.Installer.Cryptography;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.CDSPackage;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.Extractor;
using JaldeMex.Installer.Engine.MsiSeviceHandler;
using JaldeMex.Installer.Engine.OnlineHelp;
using JaldeMex.Installer.Engine.VersionAndProduct;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.WindowsApi;
using JaldeMex.Installer.WindowsApi.WindowsApi;
using JaldeMex.Installer.WindowsApi.WindowsApi.Msi;

namespace JaldeMex.Installer.Engine.Component
{
	/// <summary>
	/// Creates its own MsiInstallerComponentHandler and receives every other handler from the
	/// caller. Progress from the inner handlers is re-raised through this class's events until
	/// Dispose detaches the subscriptions.
	/// </summary>
	public class InstallUninstallHandler : IDisposable
	{
		private readonly IDatabaseService _databaseService;
		private readonly MsiInstallerComponentHandler _installComponentHandler;
		private readonly IBasicComponentHandler _basicComponentHandler;
		private readonly IOnlineHelpService _onlineHelpService;
		private readonly IVersionHandler _versionHandler;
		private readonly IExtractorService _extractionService;
		private readonly IMsiHandler _msiHandler;
		private readonly ICopyPasteComponentHandler _copyPasteComponentHandler;
		private readonly IFileSystemManager _fileSystemManager;
		private readonly AddOnHandler _addOnHandler;
		/// <summary>
		/// Set by InstallComponentHandler_MsiProgressEvent on the first MSI error and read by
		/// InstallSingleComponent after the MSI call returns. When it is set, the component is
		/// installed again even if the call reported success.
		/// </summary>
		private bool _retryInstallation;
		/// <summary>
		/// Set when a second MSI error arrives while some installable component needs a reboot.
		/// InstallSingleComponent reads it after its retry to raise RebootRequiredComponentEvent.
		/// </summary>
		private bool _instantRebootRequired;
		/// <summary>
		/// Counts the retries requested by the progress handler, so only the first MSI error is
		/// answered with Retry. InstallSingleComponent and RepairSingleComponent reset it to 0
		/// after their own retry.
		/// </summary>
		private int _retryInstallationCount;
		/// <summary>
		/// Processed in list order, and the list position becomes the "n of total" number in the
		/// action events. The caller fills it.
		/// </summary>
		public List<ComponentInfo> InstallableComponents { get; set; }

		public List<ComponentInfo> UnInstallableComponents { get; set; }

		public List<ComponentInfo> RepairComponents { get; set; }

		public event EventHandler<InstallerProgressEventArgs> InstallerProgressEvent;

		public event EventHandler<MsiProgressEventArgs> MsiInstallerProgressEvent;

		public event EventHandler<RebootRequiredEventArgs> RebootRequiredComponentEvent;

		public event EventHandler<InstallerActionEventArgs> InstallActionStartEvent;

		public event EventHandler<InstallerActionEventArgs> UninstallActionStartEvent;

		public event EventHandler<WrongChecksumOrSignatureEventArgs> WrongChecksumOrSignatureEvent;

		/// <summary>
		/// Read only through IsActionCancelled, so a cancel takes effect at the next check between
		/// steps, not in the middle of a component operation.
		/// </summary>
		public bool CancelAction { get; set; }

		/// <summary>
		/// While true, IsActionCancelled blocks the worker thread, which holds the loops at their
		/// next checkpoint.
		/// </summary>
		public bool PauseAction { get; set; }

		/// <summary>
		/// Subscribes to the inner handlers as its last step, so their progress is forwarded from
		/// construction onward. The three component lists start empty, not null.
		/// </summary>
		public InstallUninstallHandler(IVersionHandler versionHandler, IExtractorService extractionService, IDatabaseService databaseService, IBasicComponentHandler basicComponentHandler, IOnlineHelpService onlineHelpService, IMsiHandler msiHandler, IFileSystemManager fileSystemManager, ICopyPasteComponentHandler copyPasteComponentHandler, AddOnHandler addOnHandler)
		{
			_databaseService = databaseService;
			_basicComponentHandler = basicComponentHandler;
			_msiHandler = msiHandler;
			_installComponentHandler = new MsiInstallerComponentHandler(msiHandler, fileSystemManager);
			_onlineHelpService = onlineHelpService;
			_versionHandler = versionHandler;
			_extractionService = extractionService;
			_copyPasteComponentHandler = copyPasteComponentHandler;
			_fileSystemManager = fileSystemManager;
			_addOnHandler = addOnHandler;
			InstallableComponents = new List<ComponentInfo>();
			UnInstallableComponents = new List<ComponentInfo>();
			RepairComponents = new List<ComponentInfo>();
			SubscribeEvents();
		}

		/// <summary>
		/// Public and not guarded: calling it a second time adds duplicate handlers, and each
		/// forwarded event is then raised twice.
		/// </summary>
		public void SubscribeEvents()
		{
			_installComponentHandler.MsiInstallerProgressStartEvent += MsiInstallerProgressStartEvent;
			_installComponentHandler.MsiProgressEvent += InstallComponentHandler_MsiProgressEvent;
			_basicComponentHandler.InstallerProgressStartEvent += BasicComponentHandler_InstallerProgressStartEvent;
		}

		private void UnsubscribeEvents()
		{
			_installComponentHandler.MsiInstallerProgressStartEvent -= MsiInstallerProgressStartEvent;
			_installComponentHandler.MsiProgressEvent -= InstallComponentHandler_MsiProgressEvent;
			_basicComponentHandler.InstallerProgressStartEvent -= BasicComponentHandler_InstallerProgressStartEvent;
		}

		/// <summary>
		/// Invokes the subscribers synchronously; they signal their choice by setting
		/// IsSignatureIgnoredByUser on the same args object. A true result means the caller
		/// continues despite the mismatch. With no subscriber, the flag keeps the value it had when
		/// the args were built.
		/// </summary>
		public bool RaiseWrongChecksumOrSignatureEvent(object sender, WrongChecksumOrSignatureEventArgs wrongChecksumOrSignatureEventArgs)
		{
			this.WrongChecksumOrSignatureEvent?.Invoke(sender, wrongChecksumOrSignatureEventArgs);
			return wrongChecksumOrSignatureEventArgs.IsSignatureIgnoredByUser;
		}

		/// <summary>
		/// Decides how an MSI error is answered. With count 0, an error gets Retry, sets
		/// _retryInstallation and raises the count to 1. A second error while any installable
		/// component has IsRebootRequired also gets Retry and sets _instantRebootRequired. In every
		/// other case, including a second error with no reboot component, the event goes to
		/// MsiInstallerProgressEvent with the original sender, and subscribers may set Result.
		/// </summary>
		public void InstallComponentHandler_MsiProgressEvent(object sender, MsiProgressEventArgs e)
		{
			if (e.ProgressEventType == MsiProgressEventType.Error && _retryInstallationCount < 1)
			{
				UpdateLog.Error("Installer error, setting _retryInstallation flag");
				e.Result = MessageBoxResult.Retry;
				_retryInstallation = true;
				_retryInstallationCount = (_retryInstallationCount + 1);
			}
			else if (e.ProgressEventType == MsiProgressEventType.Error && _retryInstallationCount >= 1 && InstallableComponents.Any((ComponentInfo c) => c.IsRebootRequired))
			{
				UpdateLog.Error("Installer error and reboot required, setting _instantRebootRequired flag");
				e.Result = MessageBoxResult.Retry;
				_instantRebootRequired = true;
			}
			else
			{
				this.MsiInstallerProgressEvent?.Invoke(sender, e);
			}
		}

		/// <summary>
		/// Raised from this class with the list of components that need a restart; the subscribers
		/// decide what to do with it.
		/// </summary>
		public void RaiseRebootRequiredComponentEvent(RebootRequiredEventArgs rebootRequiredEventArgs)
		{
			UpdateLog.Info("Reboot required by msi.");
			this.RebootRequiredComponentEvent?.Invoke(this, rebootRequiredEventArgs);
		}

		/// <summary>
		/// Replaces the original sender with this handler, so subscribers see one source for
		/// basic-handler progress.
		/// </summary>
		public void BasicComponentHandler_InstallerProgressStartEvent(object sender, InstallerProgressEventArgs e)
		{
			this.InstallerProgressEvent?.Invoke(this, e);
		}

		/// <summary>
		/// Replaces the sender with this handler, the same way as the basic-handler forwarder.
		/// </summary>
		public void MsiInstallerProgressStartEvent(object sender, InstallerProgressEventArgs e)
		{
			this.InstallerProgressEvent?.Invoke(this, e);
		}

		/// <summary>
		/// Not subscribed in this class; it re-raises extraction progress through
		/// InstallerProgressEvent when something else attaches it.
		/// </summary>
		public void ExtractionStartEvent(object sender, InstallerProgressEventArgs e)
		{
			this.InstallerProgressEvent?.Invoke(this, e);
		}

		/// <summary>
		/// Turns a 0-based loop index into the 1-based position shown to users; index 2 of 5
		/// components is reported as 3 of 5. The component name is translated for the currently
		/// selected language.
		/// </summary>
		public void RaiseInstallAction(int componentIndex, InstallerAction installerAction, InstallerStatus installerStatus, int totalComponentsCount, ComponentInfo component)
		{
			InstallerActionEventArgs installerActionEventArgs = new InstallerActionEventArgs(Utility.GetTranslatedComponentNameForCurrentlySelectedLanguage(component), componentIndex + 1, totalComponentsCount, installerAction, installerStatus);
			this.InstallActionStartEvent?.Invoke(this, installerActionEventArgs);
		}

		public void RaiseUninstallActionStartEvent(InstallerActionEventArgs installerActionEventArgs)
		{
			this.UninstallActionStartEvent?.Invoke(this, installerActionEventArgs);
		}

		/// <summary>
		/// Picks the path: basic handler when UpgradeCode is null and the component is not
		/// copy-paste, copy-paste handler when flagged, MSI otherwise. Every path retries once
		/// after deleting UnpackedDirectoryPath and extracting again; a second failure propagates.
		/// On success, the component with the same label in the product is marked installed and its
		/// pending Install action is removed from the database.
		/// </summary>
		public void InstallSingleComponent(InstallerProductConfiguration selectedProduct, ComponentInfo component)
		{
			UpdateLog.Info("Installation started: " + component.Label);
			if (component.UpgradeCode == null && !component.IsCopyPasteOperation)
			{
				// The basic handler needs the repository service, so it is started or confirmed
				// running before the first attempt.
				StartRepositoryService(selectedProduct);
				try
				{
					_basicComponentHandler.Install(selectedProduct, component);
				}
				catch (Exception)
				{
					UpdateLog.Error("Retrying installation process: " + component.Name);
					Utility.DeleteDirectory(component.UnpackedDirectoryPath);
					// Passes false as the third argument for this re-extraction; the loop's own
					// extraction passes the same value.
					_extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, false);
					_basicComponentHandler.Install(selectedProduct, component);
				}
			}
            else if (component.IsCopyPasteOperation)
            {
                try
                {
                    _copyPasteComponentHandler.InstallCopyPasteItems(selectedProduct, component);
                }
                catch (Exception)
                {
                    UpdateLog.Error("Retrying installation process: " + component.Name);
                    Utility.DeleteDirectory(component.UnpackedDirectoryPath);
                    _extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, false);
                    _copyPasteComponentHandler.InstallCopyPasteItems(selectedProduct, component);
                }
            }
            else
			{
				// The progress handler may set _retryInstallation during this call, so a reinstall
				// can happen even when the returned code is success.
				MsiError msiError = _installComponentHandler.Install(selectedProduct, component);
				if (_retryInstallation || (msiError != MsiError.MsiErrorSuccess && msiError != MsiError.SucessRebootInitiated))
				{
					UpdateLog.Error("Retrying installation process: " + component.Name);
					Utility.DeleteDirectory(component.UnpackedDirectoryPath);
					_extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, false);
					msiError = _installComponentHandler.Install(selectedProduct, component);
					// Resets both flags after the retry so the next component again gets one retry
					// answer from the progress handler.
					_retryInstallation = false;
					_retryInstallationCount = 0;
					// Raises a restart request for all installable components flagged for reboot.
					// This runs only within this retry branch.
					if (_instantRebootRequired)
					{
						UpdateLog.Info("Restart requested");
						RaiseRebootRequiredComponentEvent(new RebootRequiredEventArgs((from c in InstallableComponents
							where c.IsRebootRequired
							select c).ToList()));
					}
				}
				// Reflects only the final attempt: a retry that succeeds without reboot clears the
				// flag even if the first attempt needed one.
				component.IsRebootRequired = (msiError == MsiError.SucessRebootInitiated);
				// Only success and success-with-reboot pass; any other code, even after the retry,
				// throws MsiInstallerException.
				switch (msiError)
				{
                    case MsiError.MsiErrorSuccess:
					case MsiError.SucessRebootInitiated:
						break;
					default:
						UpdateLog.Error("Msi error result: " + msiError.ToString());
						throw new MsiInstallerException(msiError);
				}
			}
			// First throws InvalidOperationException if the selected product has no component with
			// this label, and the pending action is then left in place.
			selectedProduct.Components.First((ComponentInfo x) => x.Label == component.Label).IsInstalled = true;
			_databaseService.DeletePendingAction(component.Label, InstallerAction.Install);
		}

		/// <summary>
		/// Picks the path differently from install: MSI Repair when UpgradeCode is set, copy-paste
		/// reinstall when flagged, otherwise a basic-handler Install. Each path retries once after
		/// re-extraction. The pending Repair action is deleted only when no exception escapes.
		/// </summary>
		public void RepairSingleComponent(InstallerProductConfiguration selectedVersion, ComponentInfo component)
		{
			if (component.UpgradeCode != null && !component.IsCopyPasteOperation)
			{
				// Any code other than success or success-with-reboot causes one re-extraction and
				// a second Repair call. A second failing code throws.
				MsiError msiError = _installComponentHandler.Repair(component);
				switch (msiError)
				{
                    case MsiError.MsiErrorSuccess:
					case MsiError.SucessRebootInitiated:
						break;
					default:
						UpdateLog.Error("Retrying reparation process: " + component.Label);
						Utility.DeleteDirectory(component.UnpackedDirectoryPath);
						_extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, false);
						msiError = _installComponentHandler.Repair(component);
						// Clears the retry flags as the install path does, so a flag left by the
						// progress handler does not carry over to the next component.
						_retryInstallation = false;
						_retryInstallationCount = 0;
						break;
				}
				if (msiError != MsiError.MsiErrorSuccess && msiError != MsiError.SucessRebootInitiated)
				{
					UpdateLog.Error("Repair windows installer component failed with result " + msiError.ToString());
					throw new MsiInstallerException(msiError);
				}
			}
			else if (component.IsCopyPasteOperation)
			{
				try
				{
                    _copyPasteComponentHandler.InstallCopyPasteItems(selectedVersion, component);
                }
                catch (Exception)
				{
					UpdateLog.Error("Retrying installation process: " + component.Name);
					Utility.DeleteDirectory(component.UnpackedDirectoryPath);
					_extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, false);
					_copyPasteComponentHandler.InstallCopyPasteItems(selectedVersion, component);
				}
			}
			else
			{
				StartRepositoryService(selectedVersion);
				try
				{
					_basicComponentHandler.Install(selectedVersion, component);
				}
				catch (Exception)
				{
					UpdateLog.Error("Retrying reparation process: " + component.Label);
					Utility.DeleteDirectory(component.UnpackedDirectoryPath);
					_extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, false);
					_basicComponentHandler.Install(selectedVersion, component);
				}
			}
			_databaseService.DeletePendingAction(component.Label, InstallerAction.Repair);
		}

		/// <summary>
		/// Runs the whole loop inside a task and blocks on Wait, so the caller stays synchronous.
		/// Task.Wait wraps a failure in AggregateException, and the outer catch unwraps it so
		/// callers see ComponentServiceException, SignatureException or TaskCanceledException
		/// directly.
		/// </summary>
		public void StartInstallation()
		{
			InstallerProductConfiguration selectedVersion = _versionHandler.SelectedVersion;
			try
			{
				Task.Factory.StartNew(delegate
				{
					// Language help is installed before any component, on the same worker task.
					_onlineHelpService.InstallLanguageSpecificHelp(_onlineHelpService.SelectedLanguagesForInstallation);
					// Holds the name of the component being processed so the catch blocks below
					// can include it in their messages.
					string componentName = string.Empty;
					try
					{
						for (int i = 0; i < InstallableComponents.Count; i++)
						{
							ComponentInfo component = InstallableComponents[i];
							componentName = component.Name;
							// In parallel mode, extraction happens elsewhere, so the loop waits
							// until the file is both downloaded and extracted. Otherwise it waits
							// only for the download and extracts at the step further down.
							if (SettingsSerializer.Settings.ParallelExtractionModeEnabled)
							{
								WaitUntilComponentIsReadyToInstall(component);
								UpdateLog.Info(string.Format("Component {0} is ready to be installed", component.Label));
							}
							else
							{
								WaitUntilComponentIsReadyToExtract(component);
								UpdateLog.Info(string.Format("Component {0} is ready to be extracted", component.Label));
							}
							// The wait methods return normally when the download was canceled, so
							// the cancellation is detected here by the stored exception's exact
							// type.
							if (component.ComponentFileResponse?.Exception?.GetType() == typeof(TaskCanceledException))
							{
								throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
							}
							if (IsActionCancelled())
							{
								throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
							}
							// Container Seco components have no file to check or install; only
							// their database status is updated.
							if (component.IsContainerSeco)
							{
								UpdateContainerSecoInstallationStatus(component.Label);
							}
							else
							{
								// Fills a missing hash from the selected version's component with
								// the same label. When no such component exists, the hash stays
								// null for the check.
								if (component.Sha256 == null && selectedVersion.Components.Count((ComponentInfo x) => x.Label.Equals(component.Label)) > 0)
								{
									component.Sha256 = selectedVersion.Components.First((ComponentInfo x) => x.Label.Equals(component.Label)).Sha256;
								}
								// On a mismatch, the expected and actual checksums are logged, and
								// the user is asked through the event whether to continue.
								if (!Signing.ValidateComponentChecksum(component.ComponentFileResponse?.Path, component.Sha256))
								{
									UpdateLog.Error("Expected checksum of " + component.ComponentFileResponse?.Path + " is : " + component.Sha256 + "; actual checksum is: " + Signing.GetComponentChecksum(component.ComponentFileResponse?.Path));
									if (!RaiseWrongChecksumOrSignatureEvent(this, new WrongChecksumOrSignatureEventArgs(component.Name)))
									{
										// Unless the user ignores the mismatch, an online-source
										// download that is not an add-on is deleted before the
										// SignatureException is thrown. A failed delete is
										// swallowed so the signature error is what surfaces.
										if (_versionHandler.SelectedSource.SourceModeType == SourceMode.Online && !component.IsAddOn && _fileSystemManager.FileExists(component.ComponentFileResponse?.Path))
										{
											try
											{
												if (component.ComponentFileResponse != null)
												{
													_fileSystemManager.FileDelete(component.ComponentFileResponse.Path);
												}
											}
											catch (Exception)
											{
											}
										}
										throw new SignatureException(Properties.Resources.SignatureOfCmponentNotCorrect + component.Name);
									}
									UpdateLog.Info("User ignored wrong signature of component " + component.Label);
								}
								// Sequential mode extracts here. Setting UnpackedDirectoryPath to
								// DownloadPath joined with Label gives InstallSingleComponent the
								// folder its retries delete; a label "A" under download path "P"
								// gives "P\A".
								if (!SettingsSerializer.Settings.ParallelExtractionModeEnabled)
								{
									_extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, false);
									component.UnpackedDirectoryPath = Path.Combine(SettingsSerializer.Settings.DownloadPath, component.Label);
									UpdateLog.Info(string.Format("Component {0} is extracted", component.Label));
								}
								// Reports Paused before checking cancel and Running after it, so a
								// UI shows each component as waiting until the pause is lifted.
								RaiseInstallAction(i, InstallerAction.Install, InstallerStatus.Paused, InstallableComponents.Count, component);
								if (IsActionCancelled())
								{
									RaiseInstallAction(i, InstallerAction.Install, InstallerStatus.Canceled, InstallableComponents.Count, component);
									throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
								}
								RaiseInstallAction(i, InstallerAction.Install, InstallerStatus.Running, InstallableComponents.Count, component);
								InstallSingleComponent(selectedVersion, component);
								UpdateLog.Info(string.Format("Component {0} is installed", component.Label));
								// Cancel is checked again after the install, so a cancel requested
								// during the install stops the loop before the next component.
								if (IsActionCancelled())
								{
									RaiseInstallAction(i, InstallerAction.Install, InstallerStatus.Canceled, InstallableComponents.Count, component);
									throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
								}
							}
							// After the first list entry, Seco or not, the product itself is
							// recorded as installed and the registry key is updated.
							if (i == 0)
							{
								selectedVersion.IsInstalled = true;
								_databaseService.UpdateProductStatus(selectedVersion, true, selectedVersion.InstallationPath);
								_onlineHelpService.UpdateRegistryKey(selectedVersion.Label, false);
							}
							component.IsInstalled = true;
							component.IsInstall = false;
						}
					}
					catch (WebException ex)
					{
						UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
						throw new ComponentServiceException(ex.Message + ": " + componentName, ex);
					}
					catch (ComponentServiceException ex2)
					{
						UpdateLog.Error(ex2.Message + "\n" + ex2.StackTrace);
						throw;
					}
					catch (SignatureException ex3)
					{
						UpdateLog.Error(ex3.Message + "\n" + ex3.StackTrace);
						throw;
					}
					catch (TaskCanceledException)
					{
						throw;
					}
					catch (Exception ex4)
					{
						UpdateLog.Error(ex4.Message + "\n" + ex4.StackTrace);
						throw new ComponentServiceException(Properties.Resources.InstallationWasNotSuccessfulForTheComponent + componentName, ex4);
					}
				}).Wait();
			}
			catch (Exception ex5)
			{
				// Rethrows the first inner exception, or the caught exception itself when there is
				// no inner one.
				throw ex5.InnerException ?? ex5;
			}
		}

		/// <summary>
		/// Mirrors StartInstallation over RepairComponents, with three differences: it installs no
		/// help, it does not set IsInstalled or IsInstall on each component, and it raises
		/// Repair-status events before Install-status events around RepairSingleComponent.
		/// </summary>
		public void StartReparation()
		{
			InstallerProductConfiguration selectedVersion = _versionHandler.SelectedVersion;
			if (RepairComponents == null)
			{
				return;
			}
			try
			{
				Task.Factory.StartNew(delegate
				{
					string componentName = string.Empty;
					try
					{
						for (int index = 0; index < RepairComponents.Count; index++)
						{
							ComponentInfo component = RepairComponents[index];
							componentName = component.Name;
							if (SettingsSerializer.Settings.ParallelExtractionModeEnabled)
							{
								WaitUntilComponentIsReadyToInstall(component);
								UpdateLog.Info(string.Format("Component {0} is ready to be installed", component.Label));
							}
							else
							{
								WaitUntilComponentIsReadyToExtract(component);
								UpdateLog.Info(string.Format("Component {0} is ready to be extracted", component.Label));
							}
							// For repair, a canceled download also raises a Canceled action event
							// before throwing.
							if (component.ComponentFileResponse?.Exception?.GetType() == typeof(TaskCanceledException))
							{
								RaiseInstallAction(index, InstallerAction.Repair, InstallerStatus.Canceled, RepairComponents.Count, component);
								throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
							}
							RaiseInstallAction(index, InstallerAction.Repair, InstallerStatus.Paused, RepairComponents.Count, component);
							if (IsActionCancelled())
							{
								RaiseInstallAction(index, InstallerAction.Repair, InstallerStatus.Canceled, RepairComponents.Count, component);
								throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
							}
							if (component.IsContainerSeco)
							{
								UpdateContainerSecoInstallationStatus(component.Label);
							}
							else
							{
								RaiseInstallAction(index, InstallerAction.Repair, InstallerStatus.Running, RepairComponents.Count, component);
								if (component.Sha256 == null && selectedVersion.Components.Count((ComponentInfo x) => x.Label.Equals(component.Label)) > 0)
								{
									component.Sha256 = selectedVersion.Components.First((ComponentInfo x) => x.Label.Equals(component.Label)).Sha256;
								}
								if (!Signing.ValidateComponentChecksum(component.ComponentFileResponse?.Path, component.Sha256))
								{
									UpdateLog.Error("Expected checksum of " + component.ComponentFileResponse?.Path + " is : " + component.Sha256 + "; actual checksum is: " + Signing.GetComponentChecksum(component.ComponentFileResponse?.Path));
									if (!RaiseWrongChecksumOrSignatureEvent(this, new WrongChecksumOrSignatureEventArgs(component.Name)))
									{
										if (_versionHandler.SelectedSource.SourceModeType == SourceMode.Online && !component.IsAddOn && _fileSystemManager.FileExists(component.ComponentFileResponse?.Path))
										{
											try
											{
												if (component.ComponentFileResponse != null)
												{
													_fileSystemManager.FileDelete(component.ComponentFileResponse.Path);
												}
											}
											catch (Exception)
											{
											}
										}
										throw new SignatureException(Properties.Resources.SignatureOfCmponentNotCorrect + component.Name);
									}
									UpdateLog.Info("User ignored wrong signature of component " + component.Label);
								}
								if (!SettingsSerializer.Settings.ParallelExtractionModeEnabled)
								{
									_extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, false);
									component.UnpackedDirectoryPath = Path.Combine(SettingsSerializer.Settings.DownloadPath, component.Label);
									UpdateLog.Info(string.Format("Component {0} is extracted", component.Label));
								}
								RaiseInstallAction(index, InstallerAction.Install, InstallerStatus.Paused, RepairComponents.Count, component);
								if (IsActionCancelled())
								{
									RaiseInstallAction(index, InstallerAction.Install, InstallerStatus.Canceled, RepairComponents.Count, component);
									throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
								}
								RaiseInstallAction(index, InstallerAction.Install, InstallerStatus.Running, RepairComponents.Count, component);
								RepairSingleComponent(selectedVersion, component);
								if (IsActionCancelled())
								{
									RaiseInstallAction(index, InstallerAction.Install, InstallerStatus.Canceled, RepairComponents.Count, component);
									throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
								}
							}
							// As in installation, the product is marked installed after the first
							// repaired entry.
							if (index == 0)
							{
								selectedVersion.IsInstalled = true;
								_databaseService.UpdateProductStatus(selectedVersion, true, selectedVersion.InstallationPath);
								_onlineHelpService.UpdateRegistryKey(selectedVersion.Label, false);
							}
						}
					}
					catch (WebException ex)
					{
						UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
						throw new ComponentServiceException(ex.Message + ": " + componentName, ex);
					}
					catch (ComponentServiceException ex2)
					{
						UpdateLog.Error(ex2.Message + "\n" + ex2.StackTrace);
						throw;
					}
					catch (SignatureException ex3)
					{
						UpdateLog.Error(ex3.Message + "\n" + ex3.StackTrace);
						throw;
					}
					catch (TaskCanceledException)
					{
						throw;
					}
					catch (Exception ex4)
					{
						UpdateLog.Error(ex4.Message + "\n" + ex4.StackTrace);
						throw new ComponentServiceException(Properties.Resources.InstallationWasNotSuccessfulForTheComponent + componentName, ex4);
					}
				}).Wait();
			}
			catch (Exception ex5)
			{
				throw ex5.InnerException ?? ex5;
			}
		}

		/// <summary>
		/// Removes the pending Install action and sets the installed flag for a container Seco.
		/// Both the install and repair loops use it.
		/// </summary>
		private void UpdateContainerSecoInstallationStatus(string containerSecoLabel)
		{
			_databaseService.DeletePendingAction(containerSecoLabel, InstallerAction.Install);
			_databaseService.UpdateContainerSecoInstallationStatus(containerSecoLabel, isInstalled: true);
		}

		/// <summary>
		/// Polls every 100 ms, first until a file response exists and then until the file is both
		/// present and extracted or an exception is stored. There is no timeout. It returns
		/// normally on success or on TaskCanceledException and throws any other stored exception,
		/// so callers must check for cancellation themselves.
		/// </summary>
		internal void WaitUntilComponentIsReadyToInstall(ComponentInfo component)
		{
			while (component.ComponentFileResponse == null)
			{
				Thread.Sleep(100);
			}
			while ((!component.ComponentFileResponse.IsFileExisted || !component.ComponentFileResponse.IsFileExtracted) && component.ComponentFileResponse.Exception == null)
			{
				Thread.Sleep(100);
			}
			if (component.ComponentFileResponse.IsFileExisted && component.ComponentFileResponse.IsFileExtracted)
			{
				return;
			}
			if (component.ComponentFileResponse.Exception.GetType() == typeof(TaskCanceledException))
			{
				return;
			}
			throw component.ComponentFileResponse.Exception;
		}

		/// <summary>
		/// Same polling as WaitUntilComponentIsReadyToInstall, but it waits only for IsFileExisted,
		/// because the caller extracts the file itself.
		/// </summary>
		public void WaitUntilComponentIsReadyToExtract(ComponentInfo component)
		{
			while (component.ComponentFileResponse == null)
			{
				Thread.Sleep(100);
			}
			while (!component.ComponentFileResponse.IsFileExisted && component.ComponentFileResponse.Exception == null)
			{
				Thread.Sleep(100);
			}
			if (component.ComponentFileResponse.IsFileExisted)
			{
				return;
			}
			if (component.ComponentFileResponse.Exception.GetType() == typeof(TaskCanceledException))
			{
				return;
			}
			throw component.ComponentFileResponse.Exception;
		}

		/// <summary>
		/// Resolves the product configuration by label from the installed versions. If the label is
		/// absent or the lookup throws, it falls back to the selected version. It then uninstalls
		/// through the Seco, copy-paste, basic or MSI path and finally clears the component's
		/// installed flag and its pending Uninstall action.
		/// </summary>
		public void UninstallSingleComponent(string productLabel, ComponentInfo component)
		{
			UpdateLog.Info("Uninstallation started: " + component.Label);
			string argument;
			InstallerProductConfiguration installerProductConfiguration;
			try
			{
				if (_versionHandler.InstalledVersions.Count((InstallerProductConfiguration x) => x.Label == productLabel) > 0)
				{
					installerProductConfiguration = _versionHandler.InstalledVersions.First((InstallerProductConfiguration x) => x.Label == productLabel);
				}
				else
				{
					installerProductConfiguration = _versionHandler.SelectedVersion;
				}
			}
			catch (Exception ex)
			{
				UpdateLog.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
				installerProductConfiguration = _versionHandler.SelectedVersion;
			}
			// The configuration's custom folder is passed to the MSI uninstall below as this
			// argument string; no other path uses it.
			argument = "CUSTOMINSTALLATIONFOLDER =" + installerProductConfiguration.CustomInstallFolder;
			if (component.IsContainerSeco)
			{
				_databaseService.UpdateContainerSecoInstallationStatus(component.Label, isInstalled: false);
				component.IsInstalled = false;
				// Add-on files are deleted only when the add-on handler allows it. Errors are
				// logged so the status change above still stands.
				if (_addOnHandler.IsAddOnDeletionPossible(component.Label))
				{
					try
					{
						_addOnHandler.DeleteAddOn(component.Label);
					}
					catch (Exception ex2)
					{
						UpdateLog.Error(ex2.Message + System.Environment.NewLine + ex2.StackTrace);
					}
				}
			}
			else if (component.IsCopyPasteOperation)
			{
				_copyPasteComponentHandler.UninstallCopyPasteItems(installerProductConfiguration, component);
			}
			else if (component.ProductCode == null)
			{
				StartRepositoryService(installerProductConfiguration);
				_basicComponentHandler.UnInstall(installerProductConfiguration, component);
			}
			else
			{
				// If the MSI handler reports the product as not installed, the method returns
				// early. The configuration flag and the pending action are then left unchanged.
				if (!_msiHandler.GetInstalledVersion(component.ProductCode))
				{
					return;
				}
				MsiError msiError = _installComponentHandler.Uninstall(component, argument);
				component.IsRebootRequired = (msiError == MsiError.SucessRebootInitiated);
				switch (msiError)
				{
                    case MsiError.MsiErrorSuccess:
					case MsiError.SucessRebootInitiated:
						break;
					default:
						throw new MsiInstallerException(msiError);
				}
			}
			// Components missing from the configuration are skipped here instead of letting First
			// throw.
			if (installerProductConfiguration.Components.Count((ComponentInfo x) => x.Label == component.Label) != 0)
			{
				installerProductConfiguration.Components.First((ComponentInfo x) => x.Label == component.Label).IsInstalled = false;
			}
			_databaseService.DeletePendingAction(component.Label, InstallerAction.Uninstall);
		}

		/// <summary>
		/// Returns when there are no components and no help languages to remove. With 0 components
		/// but 1 selected language it still proceeds, so help files are deleted.
		/// </summary>
		public void StartUninstallation(string label, CdsPackageHandler _cdsPackageHandler, bool IsFullUnInstallation)
		{
			if (UnInstallableComponents.Count < 1 && (_onlineHelpService.SelectedLanguagesForUninstallation == null || _onlineHelpService.SelectedLanguagesForUninstallation.Count < 1))
			{
				return;
			}
			UninstallComponents(label, _cdsPackageHandler, IsFullUnInstallation);
		}

		private void UninstallComponents(string label, CdsPackageHandler _cdsPackageHandler, bool IsFullUnInstallation)
		{
			// Help deletion runs as a fire-and-forget task alongside the component loop; nothing
			// waits on this task directly.
			Task.Factory.StartNew(delegate
			{
				_onlineHelpService.DeleteHelpFiles(_onlineHelpService.SelectedLanguagesForUninstallation);
			});
			InstallerProductConfiguration installerProductConfiguration;
			try
			{
				// First throws when the label is not installed; that case is logged, and the
				// selected version is used instead.
				installerProductConfiguration = _versionHandler.InstalledVersions.First((InstallerProductConfiguration x) => x.Label == label);
			}
			catch (Exception ex)
			{
				UpdateLog.Error("InstalledVersions does not contain " + label);
				UpdateLog.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
				installerProductConfiguration = _versionHandler.SelectedVersion;
			}
			try
			{
				// For a full uninstall, CDS packages are put at the front of the list, so they are
				// removed before the regular components.
				AddCDSPackagesToUnInstallableComponents(IsFullUnInstallation);
				for (int i = 0; i < UnInstallableComponents.Count; i++)
				{
					ComponentInfo componentInfo = UnInstallableComponents[i];
					RaiseInstallAction(i, InstallerAction.Uninstall, InstallerStatus.Paused, UnInstallableComponents.Count, componentInfo);
					if (IsActionCancelled())
					{
						RaiseUninstallActionStartEvent(new InstallerActionEventArgs(Utility.GetTranslatedComponentNameForCurrentlySelectedLanguage(componentInfo), i + 1, UnInstallableComponents.Count, InstallerAction.Uninstall, InstallerStatus.Canceled));
						throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
					}
					UpdateLog.Info("Started uninstallation of component: " + componentInfo.Label);
					RaiseInstallAction(i, InstallerAction.Uninstall, InstallerStatus.Running, UnInstallableComponents.Count, componentInfo);
					if (componentInfo.IsComponentCDSPackage)
					{
						// CDS packages are removed by the package handler using the product's
						// English name. new Version throws on a malformed version string, and
						// First throws if no "en" name exists; either failure ends the loop and
						// reaches the catch below.
						_cdsPackageHandler.UninstallPackage(componentInfo.Label, Enumerable.First(from n in _versionHandler.SelectedProduct.Name
							where n.Language.Equals("en")
							select n).Text, new Version(_versionHandler.SelectedVersion.Version), _versionHandler.SelectedVersion.Label, _versionHandler.SelectedProduct.AvailableLanguages.Select((KeyValuePair<string, string> x) => x.Key).ToList());
					}
					else
					{
						UninstallSingleComponent(installerProductConfiguration.Label, componentInfo);
					}
					componentInfo.IsInstalled = false;
					componentInfo.IsUninstall = false;
					// External components are removed from the product configuration, not from
					// UnInstallableComponents, so the loop index stays valid.
					if (componentInfo.IsExternalComponent)
					{
						installerProductConfiguration.Components.Remove(componentInfo);
					}
					UpdateLog.Info("Completed uninstallation of component: " + componentInfo.Label);
					if (IsActionCancelled())
					{
						RaiseInstallAction(i, InstallerAction.Uninstall, InstallerStatus.Canceled, UnInstallableComponents.Count, componentInfo);
						throw new TaskCanceledException(Properties.Resources.ExecutionCancelled);
					}
					// Once no installed component remains that can be uninstalled and lacks a
					// CorrespondingProductLabel, the product's registry key is updated with true.
					if (installerProductConfiguration.Components.Count((ComponentInfo component) => component.IsInstalled && !_versionHandler.IsComponentUnableToUninstall(component) && string.IsNullOrEmpty(component.CorrespondingProductLabel)) == 0)
					{
						_onlineHelpService.UpdateRegistryKey(installerProductConfiguration.Label, true);
					}
				}
			}
			catch (Exception ex2)
			{
				UpdateLog.Error(ex2.Message + "\n" + ex2.StackTrace);
				throw;
			}
			finally
			{
				// Runs even after a failure or cancel. Its errors are only logged, so an exception
				// from the loop is not replaced.
				try
				{
					_versionHandler.WriteVersionInstallationInformationForSesu();
					_basicComponentHandler.Dispose();
				}
				catch (Exception ex3)
				{
					UpdateLog.Error(ex3.Message + "\n" + ex3.StackTrace);
				}
				// A null list does not count as empty here, because null?.Count compared to 0 is
				// false. Only a real empty list marks the product uninstalled, and CDS records are
				// also removed only for a full uninstall.
				if (_versionHandler.GetListOfUninstallableComponents(label, true)?.Count == 0)
				{
					installerProductConfiguration.IsInstalled = false;
					_databaseService.UpdateProductStatus(installerProductConfiguration, false, installerProductConfiguration.InstallationPath);
					if (IsFullUnInstallation)
					{
						_databaseService.RemoveAllCdsPackage(installerProductConfiguration.Label);
					}
				}
				// Sleeps one second, then keeps polling every second while the help service
				// reports an installation running, before returning to the caller.
				Thread.Sleep(1000);
				while (_onlineHelpService.IsHelpInstallationRunning)
				{
					Thread.Sleep(1000);
				}
			}
		}

		/// <summary>
		/// Does nothing unless this is a full uninstall. Each CDS package of the selected version
		/// becomes a ComponentInfo inserted at index 0, so the packages come before the other
		/// components in reverse order: packages A then B give [B, A, ...].
		/// </summary>
		internal void AddCDSPackagesToUnInstallableComponents(bool IsFullUnInstallation)
		{
			if (!IsFullUnInstallation)
			{
				return;
			}
			foreach (JaldeMex.Installer.Manifest.CDSPackage.CDSPackageManifest cdsPackage in _databaseService.GetAllCdsPackagesForProduct(_versionHandler.SelectedVersion.Label))
			{
				ComponentInfo item = new ComponentInfo
				{
					Label = cdsPackage.PackageLabel,
					Name = cdsPackage.Manifest.General.NameNeutral,
					IsComponentCDSPackage = true
				};
				UnInstallableComponents.Insert(0, item);
			}
		}

		/// <summary>
		/// Blocks the calling thread in 10 ms steps while PauseAction is true, then reports
		/// CancelAction. Every checkpoint in the loops therefore doubles as a pause point.
		/// </summary>
		public bool IsActionCancelled()
		{
			while (PauseAction)
			{
				Thread.Sleep(10);
			}
			return CancelAction;
		}

		/// <summary>
		/// Checks the service state first and returns if it is already started. A start failure is
		/// logged and wrapped in ComponentServiceException, with a localized hint to install again
		/// appended to the message.
		/// </summary>
		internal void StartRepositoryService(InstallerProductConfiguration installerProductConfiguration)
		{
			_basicComponentHandler.CheckIfRepositoryServiceIsRunning();
			if (_basicComponentHandler.IsRepositoryServiceStarted)
			{
				return;
			}
			try
			{
				_basicComponentHandler.StartRepositoryService(installerProductConfiguration);
			}
			catch (Exception ex)
			{
				UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
				string message = "\n" + Properties.Resources.UnableToStartRepositoryServiceInstallAgain;
				throw new ComponentServiceException("\n\n" + ex.Message + message, ex);
			}
		}

		/// <summary>
		/// Disposes the basic handler, which the uninstall flow may already have disposed, and
		/// detaches the forwarders from the inner handlers.
		/// </summary>
		public void Dispose()
		{
			_basicComponentHandler?.Dispose();
			UnsubscribeEvents();
		}
	}
}
