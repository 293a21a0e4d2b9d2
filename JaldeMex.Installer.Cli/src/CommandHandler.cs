/*
 * Turns parsed command-line options into ordered calls on IFacade, prints progress and results
 * through the console manager, and calls Exit(-1) through the environment manager when a command
 * fails. The constructor subscribes handler methods to facade events and Dispose removes them, so
 * while the object lives, facade progress, reboot, checksum and MSI prompts are answered here
 * without user interaction. Most install and uninstall commands follow the same chain:
 * RetryPendingActions, then PrepareInstallation (source, catalog product and catalog version) or
 * PrepareUninstallation (installed version label), then printing the selected version and running
 * one facade action. The facade's selected source and version are shared state, so every later
 * call that reads the selected version depends on a Prepare step having run first. The checksum
 * flag and the step counters are the only state this class keeps between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Cli.Options;
using JaldeMex.Installer.Cli.Properties;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Cli
{
    using Environment = System.Environment;
    /// <summary>
    /// Keeps no product or version selection of its own; every selection is pushed into and read
    /// back from the facade, so methods here must be called in the order the commands use.
    /// </summary>
    public class CommandHandler : ICommandHandler, IDisposable
    {
        /// <summary>
        /// Single backend for every command; its selected source and selected version are set by
        /// the Prepare methods and read by later calls such as GetSelectedVersion and
        /// ExecuteComponents.
        /// </summary>
        private readonly IFacade _facade;
        private readonly IConsoleManager _consoleManager;
        private readonly IEnvironmentManager _environmentManager;
        /// <summary>
        /// Starts at -1 so the first help progress value of 0 or more is printed; nothing in this
        /// class resets it, so within one instance a value must exceed the highest printed so far
        /// to appear.
        /// </summary>
        private int _oldHelpProgress = -1;
        /// <summary>
        /// Index of the last install action seen while Running; compared with _totalInstallSteps
        /// when a reboot is requested.
        /// </summary>
        private int _currentInstallStep;
        /// <summary>
        /// Action count from the same install action start event; both counters stay 0 until such
        /// an event arrives.
        /// </summary>
        private int _totalInstallSteps;

        /// <summary>
        /// Subscribes at construction, so facade events raised by any later command on this
        /// instance reach the handlers below; Dispose undoes the subscription.
        /// </summary>
        public CommandHandler(IFacade facade, IConsoleManager consoleManager, IEnvironmentManager environmentManager)
        {
            _facade = facade;
            _consoleManager = consoleManager;
            _environmentManager = environmentManager;

            SubscribeComponentServiceEvents();
        }

        /// <summary>
        /// Records the step counters before choosing a message, so Repair and None actions still
        /// update them even though they print nothing. Example: index 3 of 5 for Install prints the
        /// time, the installing text, the component name and " (step 3/5)". An unknown action value
        /// throws ArgumentOutOfRangeException back into whatever raised the event.
        /// </summary>
        public void Facade_InstallActionStartEvent(object sender, ActionInformationEventArgs e)
        {
            // Events in any other status are ignored completely, including the counter update.
            if (e.CurrentStatus != InstallerStatusDto.Running)
            {
                return;
            }

            _totalInstallSteps = e.ActionsCount;
            _currentInstallStep = e.CurrentActionIndex;
            switch (e.CurrentAction)
            {
                case InstallerAction.Extract:
                    // No separator is added between the time and the resource text, so any spacing
                    // comes from the resource string itself.
                    _consoleManager.WriteLine(DateTime.Now.ToLongTimeString() + Resources.Extracting_Component+ e.ComponentName + " (step " + e.CurrentActionIndex + "/" + e.ActionsCount + ")");
                    break;
                case InstallerAction.Install:
                    _consoleManager.WriteLine(DateTime.Now.ToLongTimeString() + Resources.Installing_Component + e.ComponentName + " (step " + e.CurrentActionIndex + "/" + e.ActionsCount + ")");
                    break;
                case InstallerAction.Uninstall:
                    _consoleManager.WriteLine(DateTime.Now.ToLongTimeString() + Resources.Uninstalling_Component + e.ComponentName + " (step " + e.CurrentActionIndex + "/" + e.ActionsCount + ")");
                    break;
                // These two actions fall through to the same empty branch: counters updated, no
                // output.
                case InstallerAction.Repair:
                case InstallerAction.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Prints only while Running and leaves the step counters alone, so the reboot check below
        /// looks at install steps only.
        /// </summary>
        public void Facade_DownloadActionStartEvent(object sender, ActionInformationEventArgs e)
        {
            if (e.CurrentStatus == InstallerStatusDto.Running)
            {
                _consoleManager.WriteLine(DateTime.Now.ToLongTimeString() + " Downloading component: " + e.ComponentName + " (step " + e.CurrentActionIndex + "/" + e.ActionsCount + ")");
            }
        }

        /// <summary>
        /// Writes the restart notice straight to Console, not through the console manager. If a
        /// reboot arrives before the last install step, for example at step 2 of 5, the remaining
        /// installer action is cancelled; at step 5 of 5 nothing is cancelled. If no install action
        /// was seen, both counters are 0 and nothing is cancelled.
        /// </summary>
        public void Facade_RebootRequiredComponentEvent(object sender, EventArgs e)
        {
            Console.WriteLine(Resources.RestartRequired);

            if (_currentInstallStep != _totalInstallSteps)
            {
                UpdateLog.Info("user did not allow restart");
                _facade.CancelInstallerAction();
            }
        }

        /// <summary>
        /// Defaults to false and is set from the IgnoreWrongChecksumOrSignatures option at the
        /// start of the commands that have it; read by the checksum event handler and by
        /// ValidateOfflineMediumSpecificationFiles. Commands without the option leave whatever
        /// value an earlier command on the same instance set.
        /// </summary>
        private bool _ignoreWrongChecksumOrSignature;

        /// <summary>
        /// Answers the facade's checksum or signature question from the command-line option alone;
        /// no prompt is shown.
        /// </summary>
        public void Facade_WrongChecksumOrSignatureEvent(object sender, WrongChecksumOrSignatureEventArgs e)
        {
            e.IsSignatureIgnoredByUser = _ignoreWrongChecksumOrSignature;
        }

        /// <summary>
        /// Prints help download progress only when it rises. Any exception from printing is logged
        /// and swallowed, so it cannot travel back into the facade that raised the event.
        /// </summary>
        public void Facade_HelpProgressEvent(object sender, ProgressEventArgs e)
        {
            try
            {
                // Example: values 0, 5, 5, 3, 10 print 0, 5 and 10; the repeated 5 and the lower 3
                // are dropped.
                if (_oldHelpProgress >= e.Progress)
                {
                    return;
                }
                _oldHelpProgress = e.Progress;
                _consoleManager.WriteLine(DateTime.Now.ToLongTimeString()+" Help Progress: " + e.Progress);
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subscribed and unsubscribed together with the other handlers but has no body.
        /// </summary>
        public void Facade_ExecutionStartedEvent(object sender, EventArgs e)
        {
        }

        public void Facade_ExecutionCompletedEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called once from the constructor. Each subscription here has a matching removal in
        /// UnSubscribeComponentServiceEvents; a handler added here without a removal there would
        /// keep the facade holding a reference to this instance after Dispose.
        /// </summary>
        private void SubscribeComponentServiceEvents()
        {
            _facade.ExecutionStartedEvent += Facade_ExecutionStartedEvent;
            _facade.ExecutionCompletedEvent += Facade_ExecutionCompletedEvent;
            _facade.MsiInstallerProgressEvent += Facade_MsiInstallerProgressEvent;
            _facade.DownloadActionStartEvent += Facade_DownloadActionStartEvent;
            _facade.InstallActionStartEvent += Facade_InstallActionStartEvent;
            _facade.RebootRequiredComponentEvent += Facade_RebootRequiredComponentEvent;
            _facade.WrongChecksumOrSignatureEvent += Facade_WrongChecksumOrSignatureEvent;
            _facade.HelpProgressEvent += Facade_HelpProgressEvent;
        }

        /// <summary>
        /// Replies to an MSI message-box request with the facade's default result for that option,
        /// so the installer never waits for console input.
        /// </summary>
        public void Facade_MsiInstallerProgressEvent(object sender, MsiProgressEventArgs e)
        {
            e.Result = _facade.GetDefaultMessageBoxResult(e.Option);
        }

        /// <summary>
        /// Removes the same eight handlers that SubscribeComponentServiceEvents added; called from
        /// Dispose.
        /// </summary>
        private void UnSubscribeComponentServiceEvents()
        {
            _facade.ExecutionStartedEvent -= Facade_ExecutionStartedEvent;
            _facade.ExecutionCompletedEvent -= Facade_ExecutionCompletedEvent;
            _facade.DownloadActionStartEvent -= Facade_DownloadActionStartEvent;
            _facade.MsiInstallerProgressEvent -= Facade_MsiInstallerProgressEvent;
            _facade.InstallActionStartEvent -= Facade_InstallActionStartEvent;
            _facade.RebootRequiredComponentEvent -= Facade_RebootRequiredComponentEvent;
            _facade.WrongChecksumOrSignatureEvent -= Facade_WrongChecksumOrSignatureEvent;
            _facade.HelpProgressEvent -= Facade_HelpProgressEvent;
        }

        public List<string> GetSourceList()
        {
            return _facade.GetSourceList();
        }

        /// <summary>
        /// Three outcomes that callers must tell apart: an invalid source gives null, success gives
        /// the facade's list, and any exception is logged and gives an empty list. The source is
        /// only checked here, not selected, so the list comes from whatever source the facade
        /// already has selected.
        /// </summary>
        public List<ProductInfoDto> GetProducts(AvailableProducts availableProductsOptions)
        {
            try
            {
                return CheckIsLocalRepositoryValid(availableProductsOptions.Source) ? _facade.GetAvailableProducts(): null;
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message+ "\n" + ex.StackTrace);
                return new List<ProductInfoDto>();
            }
        }

        /// <summary>
        /// Tries the catalog first, treating the options like an installation with getCommand set
        /// so PrepareInstallation writes nothing to the database and GetVersion skips its
        /// installed-version branches. If that fails, it falls back to the installed version with
        /// the same id and version. Both errors are logged, and only when both paths fail is a
        /// BaseException with the combined not-found text thrown.
        /// </summary>
        public List<ComponentInfoDto> GetAvailableComponents(AvailableComponents availableComponentsOptions)
        {
            try
            {
                PrepareInstallation(availableComponentsOptions, getCommand: true);
                return _facade.GetAvailableComponents();
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                try
                {
                    // No Source is copied because PrepareUninstallation reads only ProductId and
                    // Version; Build is carried along but not used there.
                    var productDetails = new ProductDetails
                    {
                        ProductId = availableComponentsOptions.ProductId,
                        Version = availableComponentsOptions.Version,
                        Build = availableComponentsOptions.Build
                    };
                    PrepareUninstallation(productDetails);
                    return _facade.GetAvailableComponents();
                }
                catch(Exception ex1)
                {
                    UpdateLog.Error(ex1.Message + "\n" + ex1.StackTrace);
                    throw new BaseException(Resources.Components_NotFound + Resources.PossibleReasons);
                }
            }
        }

        /// <summary>
        /// Selects the installed version matching the id and version and returns its sets. There is
        /// no try/catch, so the BaseException from GetInstalledProductLabel for a version that is
        /// not installed reaches the caller unchanged.
        /// </summary>
        public List<SetInfoDto> GetAvailableSets(VersionInfoDto versionInfo)
        {
            var productDetails = new ProductDetails
            {
                ProductId = versionInfo.Id,
                Version = versionInfo.Version,
                Build = versionInfo.Build
            };
            PrepareUninstallation(productDetails);
            return _facade.GetAvailableSets();
        }
        /// <summary>
        /// Returns null for an invalid source and an empty list on any failure. A product id
        /// missing from the catalog makes GetProduct throw a BaseException, which is caught here,
        /// so that case also yields an empty list.
        /// </summary>
        public IReadOnlyCollection<VersionInfoDto> GetVersions(AvailableVersions availableVersionsOptions)
        {
            try
            {
                if (!CheckIsLocalRepositoryValid(availableVersionsOptions.Source))
                {
                    return null;
                }

                var selectedProduct = GetProduct(availableVersionsOptions.ProductId);
                return selectedProduct != null ? _facade.GetAvailableVersions(selectedProduct.Id) : null;
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                return new List<VersionInfoDto>();
            }
        }

        /// <summary>
        /// Same two-stage lookup as GetAvailableComponents: catalog first, installed version
        /// second, and a BaseException with the sets-not-found text only when both fail.
        /// </summary>
        public List<SetInfoDto> GetAvailableSets(AvailableSets availableSetsOptions)
        {
            try
            {
                PrepareInstallation(availableSetsOptions, getCommand: true);
                return _facade.GetAvailableSets();
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                try
                {
                    var productDetails = new ProductDetails
                    {
                        ProductId = availableSetsOptions.ProductId,
                        Version = availableSetsOptions.Version,
                        Build = availableSetsOptions.Build
                    };
                    PrepareUninstallation(productDetails);
                    return _facade.GetAvailableSets();
                }
                catch(Exception ex1)
                {
                    UpdateLog.Error(ex1.Message + "\n" + ex1.StackTrace);
                    throw new BaseException(Resources.Sets_NotFound + Resources.PossibleReasons);
                }
            }
        }
        /// <summary>
        /// Creates an offline medium for the product described by the options. Returns true after
        /// the catch block too, so a caller only sees true if Exit returns control.
        /// </summary>
        public bool CreateOfflineMedium(OfflineMediumCreator offlineMediumCreatorOptions)
        {
            try
            {
                try
                {
                    if (string.IsNullOrEmpty(offlineMediumCreatorOptions.DestinationPath))
                    {
                        // The default target is a Downloads folder beside the Personal folder.
                        // Example: Personal "C:\Users\<user>\Documents" gives parent
                        // "C:\Users\<user>" and destination
                        // "C:\Users\<user>\Downloads\OfflineMedium". If the parent is null,
                        // Path.Combine throws ArgumentNullException and the fixed path below is
                        // used.
                        var desktopRoot = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                        offlineMediumCreatorOptions.DestinationPath = Path.Combine(desktopRoot, "Downloads", "OfflineMedium");
                    }
                }
                catch(Exception)
                {
                    offlineMediumCreatorOptions.DestinationPath = @"C:\Downloads\OfflineMedium";
                }
                // getCommand keeps PrepareInstallation from writing product info or languages and
                // makes GetVersion resolve the requested or newest build even if a build of that
                // version is installed.
                PrepareInstallation(offlineMediumCreatorOptions, getCommand: true);
                // Must follow PrepareInstallation so the help-file choice applies to the version
                // just selected.
                _facade.SetIncludeHelpFilesOfflineMediumCreation(offlineMediumCreatorOptions.IncludeHelpFiles);
                _facade.CreateOfflineMedium(offlineMediumCreatorOptions.DestinationPath, false);
                _consoleManager.WriteLine(Resources.OfflineMediumCreationCompleted);
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.OfflineMedium_Creation_Error);
                _environmentManager.Exit(-1);
            }

            return true;
        }

        /// <summary>
        /// Full product installation. The checksum flag is set before anything else because
        /// PrepareInstallation can run ValidateOfflineMediumSpecificationFiles, which reads it.
        /// When pending actions cannot be completed, the method exits with -1 before touching the
        /// source.
        /// </summary>
        public void InstallFullProduct(InstallProduct installProductOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = installProductOptions.IgnoreWrongChecksumOrSignatures;
                if (RetryPendingActions(installProductOptions.IgnorePendingActions))
                {
                    PrepareInstallation(installProductOptions, installProductOptions.Languages);

                    // Must come after PrepareInstallation because SetInstallationPaths inspects
                    // the selected version's components to choose the x64 or x86 directory.
                    SetInstallationPaths(installProductOptions.InstallationPathApplication,
                        installProductOptions.InstallationPathOlh,
                        installProductOptions.InstallationDriveAdditionalComponents);

                    var selectedVersion = _facade.GetSelectedVersion();
                    // Help languages are applied to the version selected above; the same list is
                    // not passed to PrepareInstallation.
                    _facade.SetSelectedHelpLanguagesForInstallation(installProductOptions.OfflineHelpLanguages);
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.InstallFullProduct();
                    _consoleManager.WriteLine(Resources.InstalllationCompleted);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.Product_Installation_Error);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Works only from installed versions: there is no source check and no checksum validation.
        /// The label from PrepareUninstallation identifies the product to remove. No completion
        /// line is printed on success.
        /// </summary>
        public void UnInstallFullProduct(UnInstallProduct unInstallProductOptions)
        {
            try
            {
                if (RetryPendingActions(unInstallProductOptions.IgnorePendingActions))
                {
                    var selectedProductLabel = PrepareUninstallation(unInstallProductOptions);
                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.UninstallProduct(selectedProductLabel, unInstallProductOptions.RemoveSharedComponents);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.Product_Uninstallation_Error);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Installs the latest versions of named components. The checksum flag is set before
        /// RetryPendingActions and PrepareInstallation for the same reason as in
        /// InstallFullProduct.
        /// </summary>
        public void InstallLatestComponents(IInstallableComponents installLatestComponentsOptions, SortTypeDto sortType)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = installLatestComponentsOptions.IgnoreWrongChecksumOrSignatures;
                if (RetryPendingActions(installLatestComponentsOptions.IgnorePendingActions))
                {
                    // Duplicate names are removed with default string equality, which is
                    // case-sensitive: ["A", "b", "A"] becomes two entries, while "A" and "a" both
                    // stay.
                    var components = installLatestComponentsOptions.Components.Distinct().ToList();
                    // The returned label is the catalog version's label, which is also what the
                    // facade now has selected.
                    var selectedProductLabel = PrepareInstallation(installLatestComponentsOptions,
                        installLatestComponentsOptions.Languages);

                    SetInstallationPaths(installLatestComponentsOptions.InstallationPathApplication,
                        installLatestComponentsOptions.InstallationPathOlh,
                        installLatestComponentsOptions.InstallationDriveAdditionalComponents);

                    _facade.SetSelectedHelpLanguagesForInstallation(installLatestComponentsOptions.OfflineHelpLanguages);

                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.InstallLatestComponents(selectedProductLabel, components, sortType);
                    _consoleManager.WriteLine(Resources.InstalllationCompleted);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.Installation_Error);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Removes named components from an installed version. Duplicates are removed before the
        /// list reaches the facade, and PrepareUninstallation throws a BaseException if the version
        /// is not installed.
        /// </summary>
        public void UnInstallComponents(IUnInstallComponents unInstallComponents, SortTypeDto sortType)
        {
            try
            {
                if (RetryPendingActions(unInstallComponents.IgnorePendingActions))
                {
                    var components = unInstallComponents.Components.Distinct().ToList();
                    var selectedProductLabel = PrepareUninstallation(unInstallComponents);
                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.UninstallComponents(selectedProductLabel, components, sortType);
                    _consoleManager.WriteLine(Resources.UninstallationCompleted);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.Uninstallation_Error);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Set names are selected only after the source, version and paths are in place;
        /// ExecuteComponents then runs whatever selection the facade has built up.
        /// </summary>
        public void InstallSets(InstallSets installSetsOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = installSetsOptions.IgnoreWrongChecksumOrSignatures;
                if (RetryPendingActions(installSetsOptions.IgnorePendingActions))
                {
                    PrepareInstallation(installSetsOptions, installSetsOptions.Languages);

                    SetInstallationPaths(installSetsOptions.InstallationPathApplication,
                        installSetsOptions.InstallationPathOlh,
                        installSetsOptions.InstallationDriveAdditionalComponents);

                    // true routes each name to SelectSetForInstallation.
                    SelectSets(installSetsOptions.Sets.ToList(), true);
                    var selectedVersion = _facade.GetSelectedVersion();
                    _facade.SetSelectedHelpLanguagesForInstallation(installSetsOptions.OfflineHelpLanguages);
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.ExecuteComponents();
                    _consoleManager.WriteLine(Resources.InstalllationCompleted);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.Installation_sets_error);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Selects the installed version, marks each named set for uninstallation and runs the
        /// facade's accumulated selection.
        /// </summary>
        public void UnInstallSets(UnInstallSets unInstallSetsOptions)
        {
            try
            {
                if (RetryPendingActions(unInstallSetsOptions.IgnorePendingActions))
                {
                    PrepareUninstallation(unInstallSetsOptions);
                    SelectSets(unInstallSetsOptions.Sets.ToList(), false);
                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.ExecuteComponents();
                    _consoleManager.WriteLine(Resources.UninstallationCompleted);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.Uninstalltion_Sets_Error);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// The code is validated by the facade before any version is selected. It then selects the
        /// installed version named in the options and adds the code. An empty list of unlocked
        /// components is reported as an error, and because it is a plain BaseException,
        /// ErrorMessage prints only its own text.
        /// </summary>
        public void ActivateLocalOfferCode(LocalOfferCode localOfferCodeOptions)
        {
            try
            {
                if (_facade.ValidateLocalOfferCode(localOfferCodeOptions.Code))
                {
                    PrepareUninstallation(localOfferCodeOptions);
                    var unlockedComponents = _facade.AddLocalOfferCode(localOfferCodeOptions.Code);
                    if (unlockedComponents.Count > 0)
                    {
                        _consoleManager.WriteLine(Resources.FollowingComponentsWereUnlocked +
                                              string.Join(", ", unlockedComponents.Select(x => x.Name)));
                    }
                    else
                    {
                        throw new BaseException("No component was unlocked or the components were already unlocked.");
                    }
                }
                else
                {
                    throw new BaseException(Resources.NotValidLoc);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, "Error occured: ");
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Validates and stores the code without selecting any product or version.
        /// </summary>
        public void ImportLocalOfferCode(ImportLocalOfferCode importLocalOfferCodeOptions)
        {
            try
            {
                if (_facade.ValidateLocalOfferCode(importLocalOfferCodeOptions.Code))
                {
                    _facade.SaveLocalOfferCode(importLocalOfferCodeOptions.Code);
                    _consoleManager.WriteLine(Resources.LocalOfferCodeImported);
                }
                else
                {
                    throw new BaseException(Resources.NotValidLoc);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, "Error occured: ");
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Returns null if the facade call fails and Exit returns control.
        /// </summary>
        public IEnumerable<string> GetLocalOfferCodes()
        {
            IEnumerable<string> offerCodes = null;
            try
            {
                offerCodes = _facade.GetLocalOfferCodes();
            }
            catch (Exception e)
            {
                ErrorMessage(e, "Error occured: ");
                _environmentManager.Exit(-1);
            }

            return offerCodes;
        }

        /// <summary>
        /// The code must pass the same validation as on import before it is deleted; an invalid
        /// code becomes a BaseException with the not-valid text.
        /// </summary>
        public void RemoveLocalOfferCode(RemoveLocalOfferCode removeLocalOfferCodeOptions)
        {
            try
            {
                if (_facade.ValidateLocalOfferCode(removeLocalOfferCodeOptions.Code))
                {
                    _facade.DeleteLocalOfferCode(removeLocalOfferCodeOptions.Code);
                    _consoleManager.WriteLine(Resources.LocalOfferCodeRemoved);
                }
                else
                {
                    throw new BaseException(Resources.NotValidLoc);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, "Error occured: ");
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Replaces an installed version with a newer catalog build. updateVersion makes
        /// PrepareInstallation skip its database and language block, and it makes GetVersion exit
        /// when the build was defaulted and is not newer than the installed one.
        /// </summary>
        public void UpdateProduct(UpdateProduct updateProductOptions)
        {
            try
            {
                if (RetryPendingActions(updateProductOptions.IgnorePendingActions))
                {
                    // The empty language list is never read, because updateVersion skips the block
                    // in PrepareInstallation that uses languages.
                    var selectedProductLabel = PrepareInstallation(updateProductOptions, new List<string>(),
                        updateVersion: true);
                    var selectedVersion = _facade.GetSelectedVersion();
                    var lastInstalledVersionLabel = string.Empty;
                    var installedVersions = _facade.GetInstalledVersions();

                    // Matches on product id plus major and minor only, and the last match in the
                    // facade's order wins. Example: selected 2.3.0 with installed 2.3.1 and 2.2.0
                    // picks the 2.3.1 entry. A malformed version string makes the Version
                    // constructor throw, and that reaches the generic update error message.
                    foreach (var versionInfoDto in installedVersions)
                    {
                        var installedVersion = new Version(versionInfoDto.Version);
                        var installVersion = new Version(selectedVersion.Version);
                        if(versionInfoDto.Id == selectedVersion.Id &&
                            installedVersion.Major == installVersion.Major &&
                            installedVersion.Minor == installVersion.Minor)
                        {
                            lastInstalledVersionLabel = versionInfoDto.Label;
                        }
                    }
                    if (string.IsNullOrEmpty(lastInstalledVersionLabel))
                    {
                        throw new BaseException("No version installed which could be updated.");
                    }
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    // The old installed label and the new catalog label are passed together so the
                    // facade can replace one with the other.
                    _facade.ReplaceVersion(lastInstalledVersionLabel, selectedProductLabel, updateProductOptions.InstallNewComponents);
                    // Uses Write, so no line break follows the success text.
                    _consoleManager.Write(Resources.ProductSuccessfullyUpdated);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.Error_Occured_While_UpdatingProduct);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Installs an add-on from a file and requires the product version to be installed already,
        /// since selection goes through PrepareUninstallation. A non-empty error string from the
        /// import is printed and leads to Exit(-1).
        /// </summary>
        public void InstallAddOn(InstallAddOn installAddOnOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = installAddOnOptions.IgnoreWrongChecksumOrSignatures;
                if (RetryPendingActions(installAddOnOptions.IgnorePendingActions))
                {
                    PrepareUninstallation(installAddOnOptions);
                    var error = _facade.ImportExternalComponent(installAddOnOptions.ComponentPath, false);
                    if (!string.IsNullOrEmpty(error))
                    {
                        Console.WriteLine(error);
                        _environmentManager.Exit(-1);
                    }

                    // The component label is the file name without its extension: a path ending in
                    // "Tool.zip" yields "Tool".
                    var addOnLabels = new List<string> { Path.GetFileNameWithoutExtension(installAddOnOptions.ComponentPath) };
                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    foreach (var addOnLabel in addOnLabels)
                    {
                        _facade.SelectComponent(selectedVersion.Label, addOnLabel, false);
                    }
                    _facade.ExecuteComponents();
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.AddOn_InstallationError);
                _environmentManager.Exit(-1);
            }

            // Sits after the try block, so it is reached when no exception escaped and also
            // whenever Exit returns control.
            _consoleManager.WriteLine(Resources.AddOnInstallationCompleted);
        }

        /// <summary>
        /// Resolves every add-on name to a label before selecting any of them, so a failing lookup
        /// aborts before the facade has a partial selection.
        /// </summary>
        public void InstallAddOns(IInstallAddOns installLatestAddOns, SortTypeDto sortType)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = installLatestAddOns.IgnoreWrongChecksumOrSignatures;
                if (RetryPendingActions(installLatestAddOns.IgnorePendingActions))
                {
                    // With no language list, a version that is not installed yet receives every
                    // available language from PrepareInstallation.
                    PrepareInstallation(installLatestAddOns);
                    var addOnLabels = new List<string>();

                    foreach (var addOn in installLatestAddOns.AddOns)
                    {
                        var addOnLabel = _facade.GetAddOnLabel(addOn, sortType);
                        addOnLabels.Add(addOnLabel);
                    }

                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    foreach (var addOnLabel in addOnLabels)
                    {
                        _facade.SelectComponent(selectedVersion.Label, addOnLabel, false);
                    }
                    _facade.ExecuteComponents();
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.AddOn_InstallationError);
                _environmentManager.Exit(-1);
            }

            _consoleManager.WriteLine(Resources.AddOnInstallationCompleted);
        }

        /// <summary>
        /// Lists add-ons for the catalog version described by the options without writing anything,
        /// because getCommand is set. Returns null if the lookup fails and Exit returns control.
        /// </summary>
        public List<ComponentInfoDto> GetAvailableAddOns(IProductDetails availableAddOns)
        {
            try
            {
                PrepareInstallation(availableAddOns, getCommand: true);
                return _facade.GetAvailableAddOns();

            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.AddOn_InstallationError);
                _environmentManager.Exit(-1);
            }
            return null;
        }

        /// <summary>
        /// Resolves and unselects each add-on one at a time, then runs the selection; a failing
        /// lookup midway leaves the earlier unselections in the facade.
        /// </summary>
        public void UnInstallAddOns(IUnInstallAddOns unInstallAddOns, SortTypeDto sortType)
        {
            try
            {
                if (RetryPendingActions(unInstallAddOns.IgnorePendingActions))
                {
                    PrepareUninstallation(unInstallAddOns);

                    var selectedVersion = _facade.GetSelectedVersion();
                    foreach (var addOn in unInstallAddOns.AddOns)
                    {
                        var addOnLabel = _facade.GetAddOnLabel(addOn, sortType);
                        _facade.UnselectComponent(selectedVersion.Label, addOnLabel);
                    }
                    _facade.ExecuteComponents();
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.ErrorOccuredWhileUninstallingAddOn);
                _environmentManager.Exit(-1);
            }

            _consoleManager.WriteLine(Resources.AddOnUninstallationCompleted);
        }

        /// <summary>
        /// Imports a CDS package into an installed version. First throws when nothing matches, and
        /// that is turned into a BaseException so ErrorMessage prints just the not-installed text.
        /// The version entry comes from the first match, while the label passed to the facade comes
        /// from GetInstalledProductLabel's last match; with one installed build of that version
        /// both are the same entry.
        /// </summary>
        public void ImportCdsPackage(ImportCDSPackage importCdsPackageOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = importCdsPackageOptions.IgnoreWrongChecksumOrSignatures;
                VersionInfoDto selectedVersion;
                try
                {
                    selectedVersion = _facade.GetInstalledVersions().First(x =>
                        x.Id == importCdsPackageOptions.ProductId && x.Version == importCdsPackageOptions.Version);
                }
                catch (Exception ex)
                {
                    UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    throw new BaseException("Specified version is not installed.");
                }

                _facade.SetSelectedVersion(selectedVersion.Label);
                // The version string is parsed here, so a malformed value throws and is reported
                // with the CDS import error text.
                _facade.ImportCdsPackage(importCdsPackageOptions.CDSPackagePath, selectedVersion.Name, new Version(importCdsPackageOptions.Version), GetInstalledProductLabel(importCdsPackageOptions.ProductId, importCdsPackageOptions.Version));
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.CDSPackageImportError);
                _environmentManager.Exit(-1);
            }

            _consoleManager.WriteLine(Resources.CDSPackageImportCompleted);
        }

        /// <summary>
        /// Needs only the installed label; no version is selected in the facade.
        /// </summary>
        public void RemoveCdsPackage(RemoveCDSPackage removeCdsPackageOptions)
        {
            try
            {
                _facade.RemoveCdsPackage(removeCdsPackageOptions.CDSPackageLabel, GetInstalledProductLabel(removeCdsPackageOptions.ProductId, removeCdsPackageOptions.Version));
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.CDSPackageRemoveError);
                _environmentManager.Exit(-1);
            }

            _consoleManager.WriteLine(Resources.CDSPackageRemoveCompleted);
        }

        /// <summary>
        /// Failures are only logged, not printed, before Exit(-1); returns null if Exit returns
        /// control.
        /// </summary>
        public List<ComponentInfoDto> GetAvailableCdsPackages(AvailableCDSPackages availableCdsPackages)
        {
            try
            {
                VersionInfoDto selectedVersion;
                try
                {
                    selectedVersion = _facade.GetInstalledVersions().First(x =>
                        x.Id == availableCdsPackages.ProductId && x.Version == availableCdsPackages.Version);
                }
                catch (Exception ex)
                {
                    UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    throw new BaseException("Specified version is not installed.");
                }

                _facade.SetSelectedVersion(selectedVersion.Label);
                return _facade.GetCdsPackagesForSelectedProduct();
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                _environmentManager.Exit(-1);
            }

            return null;
        }

        /// <summary>
        /// Installs a CDS package into an installed version, either for the given languages or,
        /// when none are given, for every language key of that installed version.
        /// </summary>
        public void InstallCdsPackage(InstallCDSPackage installCdsPackageOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = installCdsPackageOptions.IgnoreWrongChecksumOrSignatures;
                VersionInfoDto selectedVersion;
                try
                {
                    selectedVersion = _facade.GetInstalledVersions().First(x =>
                        x.Id == installCdsPackageOptions.ProductId && x.Version == installCdsPackageOptions.Version);
                }
                catch (Exception ex)
                {
                    UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    throw new BaseException("Specified version is not installed.");
                }

                _facade.SetSelectedVersion(selectedVersion.Label);
                // Takes the product id from the matched entry and the version from the options;
                // both agree because the match required them to.
                var languageList = GetListOfLanguagesForCdsPackageInstallation(installCdsPackageOptions.Languages, selectedVersion.Id, installCdsPackageOptions.Version);
                _facade.InstallCdsPackage(installCdsPackageOptions.CDSPackageLabel, selectedVersion.Name, new Version(installCdsPackageOptions.Version), GetInstalledProductLabel(installCdsPackageOptions.ProductId, installCdsPackageOptions.Version), languageList);
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.CDSPackageInstallError);
                _environmentManager.Exit(-1);
            }

            _consoleManager.WriteLine(Resources.CDSPackageInstallationCompleted);
        }

        /// <summary>
        /// Uses the same installed-version lookup and language defaulting as InstallCdsPackage,
        /// then asks the facade to uninstall the package.
        /// </summary>
        public void UnInstallCdsPackage(UnInstallCDSPackage unInstallCdsPackageOptions)
        {
            try
            {
                VersionInfoDto selectedVersion;
                try
                {
                    selectedVersion = _facade.GetInstalledVersions().First(x => x.Id == unInstallCdsPackageOptions.ProductId && x.Version == unInstallCdsPackageOptions.Version);
                }
                catch (Exception ex)
                {
                    UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    throw new BaseException("Specified version is not installed.");
                }

                _facade.SetSelectedVersion(selectedVersion.Label);
                var languageList = GetListOfLanguagesForCdsPackageInstallation(unInstallCdsPackageOptions.Languages, selectedVersion.Id, unInstallCdsPackageOptions.Version);
                _facade.UninstallCdsPackage(unInstallCdsPackageOptions.CDSPackageLabel, selectedVersion.Name, new Version(unInstallCdsPackageOptions.Version), GetInstalledProductLabel(unInstallCdsPackageOptions.ProductId, unInstallCdsPackageOptions.Version), languageList);
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.CDSPackageUnInstallError);
                _environmentManager.Exit(-1);
            }

            _consoleManager.WriteLine(Resources.CDSPackageUnInstallationCompleted);
        }

        /// <summary>
        /// Runs import and install as one facade call with the same lookup and language rules, and
        /// on success prints both completion messages.
        /// </summary>
        public void ImportAndInstallCdsPackage(ImportAndInstallCDSPackage importAndInstallCdsPackageOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = importAndInstallCdsPackageOptions.IgnoreWrongChecksumOrSignatures;
                VersionInfoDto selectedVersion;
                try
                {
                    selectedVersion = _facade.GetInstalledVersions().First(x => x.Id == importAndInstallCdsPackageOptions.ProductId && x.Version == importAndInstallCdsPackageOptions.Version);
                }
                catch (Exception ex)
                {
                    UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    throw new BaseException("Specified version is not installed.");
                }

                _facade.SetSelectedVersion(selectedVersion.Label);
                var languageList = GetListOfLanguagesForCdsPackageInstallation(importAndInstallCdsPackageOptions.Languages, selectedVersion.Id, importAndInstallCdsPackageOptions.Version);
                _facade.ImportAndInstallCdsPackage(importAndInstallCdsPackageOptions.CDSPackagePath, selectedVersion.Name, new Version(importAndInstallCdsPackageOptions.Version), GetInstalledProductLabel(importAndInstallCdsPackageOptions.ProductId, importAndInstallCdsPackageOptions.Version), languageList);
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.CDSPackageInstallError);
                _environmentManager.Exit(-1);
            }

            _consoleManager.WriteLine(Resources.CDSPackageImportCompleted);
            _consoleManager.WriteLine(Resources.CDSPackageInstallationCompleted);
        }

        /// <summary>
        /// Passes the target zip path straight to the facade.
        /// </summary>
        public void CollectLogFiles(CollectLogFiles collectLogFilesOptions)
        {
            try
            {
                _facade.CollectZipAndSaveLogFiles(collectLogFilesOptions.ZipFilePath);
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.CollectLogFilesError);
                _environmentManager.Exit(-1);
            }

            _consoleManager.WriteLine(Resources.CollectLogFilesCompleted);
        }

        /// <summary>
        /// Repair goes through PrepareInstallation, so the source is verified and a version that is
        /// not installed yet is registered as if it were being installed.
        /// </summary>
        public void RepairProduct(RepairProduct repairProductOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = repairProductOptions.IgnoreWrongChecksumOrSignatures;
                if (RetryPendingActions(repairProductOptions.IgnorePendingActions))
                {
                    PrepareInstallation(repairProductOptions);
                    _consoleManager.WriteLine("Repairing product started");
                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.RepairInstallation();
                    _consoleManager.WriteLine("Product repaired");
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, "Error occurred while repairing the product");
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Passes the languages to PrepareInstallation and also updates the language list here. For
        /// a version that is already installed, PrepareInstallation skips its language block, so
        /// this call is what applies the new list.
        /// </summary>
        public void InstallAdditionalLanguages(InstallAdditionalLanguages installAdditionalLanguagesOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = installAdditionalLanguagesOptions.IgnoreWrongChecksumOrSignatures;
                if (RetryPendingActions(installAdditionalLanguagesOptions.IgnorePendingActions))
                {
                    PrepareInstallation(installAdditionalLanguagesOptions, installAdditionalLanguagesOptions.Languages);
                    _facade.UpdateInstallLanguageList(installAdditionalLanguagesOptions.Languages.Distinct().ToList());
                    // Called after the list update so the facade works from the list just set.
                    _facade.UpdateLanguages(true);

                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.ExecuteComponents();
                    _consoleManager.WriteLine(Resources.InstalllationCompleted);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.InstallAdditionalLanguagesError);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Removes languages from an installed version. The version comes from the installed list,
        /// but the source and the catalog product are still verified first.
        /// </summary>
        public void UnInstallLanguages(UnInstallLanguages unInstallLanguagesOptions)
        {
            try
            {
                _ignoreWrongChecksumOrSignature = unInstallLanguagesOptions.IgnoreWrongChecksumOrSignatures;
                if (RetryPendingActions(unInstallLanguagesOptions.IgnorePendingActions))
                {
                    PrepareLanguageUninstallation(unInstallLanguagesOptions);

                    // Both initial values are overwritten by the out parameters below.
                    string languagesForUninstallation = "";
                    var remainingInstalledLanguages = new List<string>();

                    // Duplicates are removed before splitting; the helper returns a comma-joined
                    // string of languages to remove and the list of languages to keep.
                    CreateLanguagesForUninstallationStringAndRemainingInstalledLanguagesList(
                        unInstallLanguagesOptions.Languages.Distinct().ToList(),
                        out languagesForUninstallation,
                        out remainingInstalledLanguages);

                    // The removal string is passed before the reduced install list and before
                    // UpdateLanguages, matching the order used for additional languages.
                    _facade.UpdateLanguagesForUninstallation(languagesForUninstallation);
                    _facade.UpdateInstallLanguageList(remainingInstalledLanguages);
                    _facade.UpdateLanguages(true);

                    var selectedVersion = _facade.GetSelectedVersion();
                    _consoleManager.WriteLine(Resources.Selected + selectedVersion.Name +
                                              Resources.Whitespace + selectedVersion.Version + Resources.Whitespace +
                                              selectedVersion.Build);
                    _facade.ExecuteComponents();
                    _consoleManager.WriteLine(Resources.UninstallationCompleted);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.UninstallLanguagesError);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Returns true unless pending actions fail for a reason other than the two listed below.
        /// With the ignore flag, pending actions are cleared even when there are none. Every caller
        /// exits with -1 on false.
        /// </summary>
        public bool RetryPendingActions(bool ignorePendingActions)
        {
            try
            {
                if (ignorePendingActions)
                {
                    _facade.ClearPendingActions();
                    _consoleManager.WriteLine(Resources.IgnoredPendingActions);
                    return true;
                }
                
                if (_facade.GetPendingActions().Count == 0)
                {
                    return true;
                }
                _consoleManager.WriteLine(Resources.ExecutingPendingActions);
                _facade.ExecutePendingActions();
                _consoleManager.WriteLine(Resources.PendingActionExecutionCompleted);
                return true;
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine +e.StackTrace);
                if (e.InnerException != null)
                {
                    // Exact type comparison: only an inner DirectoryNotFoundException or
                    // WebException clears the pending actions and continues; subclasses of these
                    // types fall through to the failure path.
                    if (e.InnerException.GetType() == typeof(DirectoryNotFoundException)||
                        e.InnerException.GetType() == typeof(System.Net.WebException))
                    {
                        // If this call throws, the exception leaves RetryPendingActions and
                        // reaches the caller's own catch.
                        _facade.ClearPendingActions();
                        return true;
                    }
                }

                _consoleManager.WriteLine(Resources.PendingActionsFailed + e.Message);
                _consoleManager.WriteLine(Resources.ProcessCanNotContinue);
                return false;
            }
        }

        /// <summary>
        /// The source is selected first because GetProduct and GetVersion read catalog data from
        /// it. Then the offline checksum check runs for non-online sources, the version is resolved
        /// and selected, and only then are database and language steps done. Returns the selected
        /// catalog label.
        /// </summary>
        public string PrepareInstallation(IProductDetails product, IEnumerable<string> languages = null,
            bool updateVersion = false, bool getCommand = false)
        {
            var productDetails = GetProductDetails(product);
            VerifyAndSetSelectedSource(productDetails.Source);

            var selectedProduct = GetProduct(productDetails.ProductId);

            // Only the literal "Online" skips validation; any other value is treated as an offline
            // medium path.
            if (productDetails.Source != Utilities.SourceMode.Online.ToString())
            {
                ValidateOfflineMediumSpecificationFiles(productDetails.Source);
            }
            var selectedVersion = GetVersion(selectedProduct, productDetails.Version, productDetails.Build, updateVersion, getCommand);
            _facade.SetSelectedVersion(selectedVersion.Label);
            
            // A version counts as installed when any installed entry has the same product id and
            // version string, whatever its build: installed 5.0 build 10 blocks this block for a
            // request of 5.0 build 12. Update and get commands always skip it.
            if (_facade.GetInstalledVersions().Count(x => x.Version.Equals(selectedVersion.Version)
                        && x.Id.Equals(selectedProduct.Id)) == 0 && !updateVersion && !getCommand)
            {
                // An empty or missing list means every language the catalog version offers (its
                // dictionary values).
                if(languages == null || !languages.Any())
                {
                    languages = selectedVersion.AvailableLanguages.Values;
                }

                // Reads the minimum requirement from the facade's selected version, which is the
                // one selected a few lines above.
                if (!_facade.IsProductMinRequirementFullFilled(_facade.GetSelectedVersion().MeiMinimumInstalledVersion))
                {
                    throw new BaseException(Resources.MEINotSupportedError);
                }

                // Product info is written before the language list is updated, and both only for a
                // version that is not installed yet.
                _facade.InsertProductInfoIntoDb(selectedVersion.Label);
                _facade.UpdateInstallLanguageList(languages.Distinct().ToList());
            }
            return selectedVersion.Label;
        }

        /// <summary>
        /// Accepts the literal "Online" or an existing file path; null or anything else throws a
        /// BaseException with the not-valid-path text. The check is file-based, so a directory path
        /// fails.
        /// </summary>
        public void VerifyAndSetSelectedSource(string source)
        {
            if (source == null || !CheckIsLocalRepositoryValid(source))
            {
                throw new BaseException(Resources.LocalRepositoryPathNotValid);
            }

            // The online case is passed as the SourceMode enum value; every other accepted value
            // is passed as the path string.
            if (source == Utilities.SourceMode.Online.ToString())
            {
                _facade.SetSelectedSource(Utilities.SourceMode.Online);
            }
            else
            {
                _facade.SetSelectedSource(source);
            }

        }

        /// <summary>
        /// Resolves the label of an installed version and selects it; a version that is not
        /// installed throws a BaseException from GetInstalledProductLabel.
        /// </summary>
        public string PrepareUninstallation(IUninstallDetails product)
        {
            var selectedProductLabel = GetInstalledProductLabel(product.ProductId, product.Version);
            _facade.SetSelectedVersion(selectedProductLabel);
            return selectedProductLabel;
        }

        /// <summary>
        /// Any failure—a null id, an id missing from the selected source, or an error from the
        /// facade—ends as the same BaseException, with details in the log.
        /// </summary>
        public ProductInfoDto GetProduct(string productId)
        {
            try
            {
                var availableProducts = _facade.GetAvailableProducts();
                if (productId == null)
                {
                    // Thrown only so the catch below turns it into the common not-available
                    // message.
                    throw new ArgumentException();
                }
                return availableProducts.First(availableProduct => availableProduct.Id == productId);
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                throw new BaseException("Specified product is not available at selected source.");
            }
        }

        /// <summary>
        /// Resolves a catalog version from optional version and build strings. Versions and builds
        /// are compared as System.Version, so "1.10" ranks above "1.9"; a plain string sort would
        /// not. A null version takes the highest available; a null build takes the highest build of
        /// that version and marks the build as defaulted. Any failure becomes a BaseException with
        /// the not-available text.
        /// </summary>
        public VersionInfoDto GetVersion(ProductInfoDto selectedProduct, string versionNumber, string buildNumber,
            bool updateVersion, bool getCommand)
        {
            try
            {
                var availableVersions = _facade.GetAvailableVersions(selectedProduct.Id);

                if (versionNumber == null)
                {
                    versionNumber = availableVersions.OrderBy(x => new Version(x.Version)).ToList().Last().Version;
                }

                // True means the caller supplied a build; only a defaulted build is later checked
                // for being newer than the installed one.
                bool allowLastBuildDefault = true;
                if(buildNumber == null)
                {
                    allowLastBuildDefault = false;
                    buildNumber = availableVersions.Where(x => x.Version.Equals(versionNumber))
                        .OrderBy(x => new Version(x.Build)).ToList().Last().Build;
                }

                var installedVersions = _facade.GetInstalledVersions();

                // For a plain install of a version that is already installed, the requested build
                // is ignored and the catalog entry with the installed build is returned. Example:
                // installed 5.0 build 10 with requested build 12 returns the build 10 entry. The
                // build is compared as a Version here but as a string in the final lookup.
                if (installedVersions.Count(x =>
                        x.Version.Equals(versionNumber) && x.Id.Equals(selectedProduct.Id)) > 0 && !updateVersion && !getCommand)
                {
                    var installedVersion = installedVersions.First(x =>
                        x.Version.Equals(versionNumber) && x.Id.Equals(selectedProduct.Id));
                    return availableVersions.First(x => x.Version.Equals(versionNumber)
                                                        && new Version(x.Build).Equals(new Version(installedVersion.Build)));
                }

                // For an update, the requested or defaulted build is used. If the build was
                // defaulted and is not newer than the installed build, the message is printed and
                // the process exits.
                if (installedVersions.Count(x =>
                        x.Version.Equals(versionNumber) && x.Id.Equals(selectedProduct.Id)) > 0 && updateVersion && !getCommand)
                {
                    var selectedVersion = availableVersions.First(x => x.Version.Equals(versionNumber) && x.Build.Equals(buildNumber));

                    var installedVersion = installedVersions.First(x => x.Version.Equals(versionNumber) && x.Id.Equals(selectedProduct.Id));

                    if(allowLastBuildDefault == false && new Version(selectedVersion.Build) <= new Version(installedVersion.Build))
                    {
                        Console.WriteLine(Resources.NoNewerBuildIsAvailable);
                        _environmentManager.Exit(-1);
                    }

                    return selectedVersion;
                }

                // Exact string match on both version and build; no match makes First throw, which
                // becomes the BaseException below.
                return availableVersions.First(x => x.Version.Equals(versionNumber) && x.Build.Equals(buildNumber));
            }
            catch(Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                throw new BaseException("Specified version or build is not available at selected source.");
            }
        }

        /// <summary>
        /// When several installed entries share the id and version, the last one in the facade's
        /// order supplies the label. The bare catch turns every failure, including no match, into
        /// the not-installed BaseException.
        /// </summary>
        public string GetInstalledProductLabel(string productId, string versionNumber)
        {
            try
            {
                var installedVersions = _facade.GetInstalledVersions();
                return installedVersions.Last(x => x.Version.Equals(versionNumber) && x.Id.Equals(productId)).Label;
            }
            catch
            {
                throw new BaseException("Specified version is not installed.");
            }
        }

        /// <summary>
        /// true sends each name to SelectSetForInstallation and false to
        /// SelectSetForUninstallation; an empty list selects nothing.
        /// </summary>
        public void SelectSets(List<string> setNames, bool install)
        {
            if (install)
            {
                foreach (var setName in setNames)
                {
                    _facade.SelectSetForInstallation(setName);
                }
            }
            else
            {
                foreach (var setName in setNames)
                {
                    _facade.SelectSetForUninstallation(setName);
                }
            }
        }

        /// <summary>
        /// Always logs the full exception. Only an exception whose exact type is BaseException
        /// prints its message alone; any other type, derived ones included, prints the caller's
        /// text, a line break, the error label and the message.
        /// </summary>
        public void ErrorMessage(Exception e, string externalMessage)
        {
            UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
            if (e.GetType() == typeof(BaseException))
            {
                _consoleManager.WriteLine(e.Message);
            }
            else
            {
                _consoleManager.WriteLine(externalMessage + Environment.NewLine + Resources.Error + e.Message);
            }
        }

        /// <summary>
        /// The literal "Online" is valid; anything else must be an existing file. File.Exists
        /// returns false for null, empty or invalid paths and for directories, and any exception
        /// also counts as invalid.
        /// </summary>
        public bool CheckIsLocalRepositoryValid(string sourcePath)
        {
            try
            {
                if (sourcePath != Utilities.SourceMode.Online.ToString() && !File.Exists(sourcePath))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the four identifying fields from the options into a ProductDetails instance used
        /// by the Prepare methods.
        /// </summary>
        private ProductDetails GetProductDetails(IProductDetails installProductOptions)
        {
            var productDetails = new ProductDetails
            {
                ProductId = installProductOptions.ProductId,
                Source = installProductOptions.Source,
                Version = installProductOptions.Version,
                Build = installProductOptions.Build
            };
            return productDetails;
        }

        /// <summary>
        /// Runs only when a checksum file exists for the product list; without one the medium
        /// passes unchecked. An invalid checksum throws a BaseException unless the ignore flag is
        /// set, in which case it is printed, logged and skipped. A SignatureOrChecksumException
        /// from the facade is reported and rethrown under the same rule.
        /// </summary>
        private void ValidateOfflineMediumSpecificationFiles(string productListPath)
        {
            if (_facade.ChecksumFileExists(productListPath))
            {
                try
                {
                    if (!_facade.IsProductListAndProductVersionListChecksumValid(productListPath))
                    {
                        if (!_ignoreWrongChecksumOrSignature)
                        {
                            throw new BaseException(Resources.OfflineMediumSpecificationFilesNotValid);
                        }
                        _consoleManager.WriteLine(Resources.OfflineMediumSpecificationFilesNotValid);
                        UpdateLog.Error(Resources.OfflineMediumSpecificationFilesNotValid);
                    }
                }
                catch (SignatureOrChecksumException e)
                {
                    ErrorMessage(e, Resources.OfflineMediumSpecificationFilesNotValid);
                    if (!_ignoreWrongChecksumOrSignature)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a selected version. If any component's architecture is exactly "x64"
        /// (case-sensitive), the application path goes to the x64 directory, otherwise to the x86
        /// directory. Null or empty arguments leave the facade's current paths unchanged.
        /// </summary>
        public void SetInstallationPaths(string installationPathApplication, string installationPathOlh, string installationDriveAdditionalComponents)
        {
            bool is64BitComponent = _facade.GetSelectedVersion().Components.Count(x => x.Architecture != null && x.Architecture.Equals("x64")) > 0;

            if (is64BitComponent && !string.IsNullOrEmpty(installationPathApplication))
            {
                _facade.UpdateInstallDirX64(installationPathApplication);
            }
            else if (!is64BitComponent && !string.IsNullOrEmpty(installationPathApplication))
            {
                _facade.UpdateInstallDirX86(installationPathApplication);
            }

            if (!string.IsNullOrEmpty(installationPathOlh))
            {
                _facade.UpdateHelpDownloadPath(installationPathOlh);
            }

            if (!string.IsNullOrEmpty(installationDriveAdditionalComponents))
            {
                _facade.UpdateInstallationDriveAdditionalComponents(installationDriveAdditionalComponents);
            }
        }

        /// <summary>
        /// Given languages are returned as they are; otherwise every language key of the first
        /// installed entry with the same version and id is used, and no match makes First throw.
        /// </summary>
        public List<string> GetListOfLanguagesForCdsPackageInstallation(IEnumerable<string> specifiedLanguages, string productId, string productVersion)
        {
            List<string> languageList;
            if (specifiedLanguages == null || !specifiedLanguages.Any())
            {
                languageList = _facade.GetInstalledVersions().First(x => x.Version.Equals(productVersion) && x.Id.Equals(productId)).AvailableLanguages.Keys.ToList();
            }
            else
            {
                languageList = specifiedLanguages.ToList();
            }

            return languageList;
        }

        /// <summary>
        /// Verifies the source and the catalog product, then takes the version from the installed
        /// list, selects it and writes its product info to the database whether or not it was
        /// written before.
        /// </summary>
        internal string PrepareLanguageUninstallation(IProductDetails product)
        {
            var productDetails = GetProductDetails(product);
            VerifyAndSetSelectedSource(productDetails.Source);

            var selectedProduct = GetProduct(productDetails.ProductId);
            var selectedVersion = GetVersionForLanguageUninstallation(product, selectedProduct);
            _facade.SetSelectedVersion(selectedVersion.Label);
            _facade.InsertProductInfoIntoDb(selectedVersion.Label);
            return selectedVersion.Label;
        }

        /// <summary>
        /// A null version defaults to the highest installed version of the product and a null build
        /// to the highest installed build of that version, both compared as System.Version. Nothing
        /// installed makes Last or First throw InvalidOperationException, which is not wrapped
        /// here.
        /// </summary>
        private VersionInfoDto GetVersionForLanguageUninstallation(IProductDetails product, ProductInfoDto selectedProduct)
        {
            var installedVersions = _facade.GetInstalledVersions();
            var versionNumber = product.Version;
            var buildNumber = product.Build;

            if (versionNumber == null)
            {
                versionNumber = installedVersions.Where(x => x.Id.Equals(selectedProduct.Id)).OrderBy(x => new Version(x.Version)).Last().Version;
            }

            if (buildNumber == null)
            {
                buildNumber = installedVersions.Where(x => x.Version.Equals(versionNumber) && x.Id.Equals(selectedProduct.Id)).OrderBy(x => new Version(x.Build)).Last().Build;
            }

            return installedVersions.First(x => x.Version.Equals(versionNumber) && x.Build.Equals(buildNumber) && x.Id.Equals(selectedProduct.Id));
        }

        /// <summary>
        /// Splits the installed languages on ';' and sorts each into removal or kept, in installed
        /// order. Example: installed "en;de;fr" with requested fr, en and es gives "en,fr" to
        /// remove and [de] kept; "es" is not installed and is dropped. Null or empty installed
        /// languages leave both outputs empty. Matching is case-sensitive.
        /// </summary>
        internal void CreateLanguagesForUninstallationStringAndRemainingInstalledLanguagesList(IEnumerable<string> languagesForUninstallationList, out string languagesForUninstallation, out List<string> remainingInstalledLanguages)
        {
            languagesForUninstallation = "";
            remainingInstalledLanguages = new List<string>();
            var productsLanguageString = _facade.GetSelectedVersion().InstalledLanguages == null ? "" : _facade.GetSelectedVersion().InstalledLanguages;
            if (!string.IsNullOrEmpty(productsLanguageString))
            {
                string[] productsLanguage = productsLanguageString.Split(';');
                bool isFirstString = true;
                foreach (string language in productsLanguage)
                {
                    if (languagesForUninstallationList.Contains(language))
                    {
                        if (isFirstString)
                        {
                            languagesForUninstallation = languagesForUninstallation + language;
                            isFirstString = false;
                        }
                        else
                        {
                            languagesForUninstallation = languagesForUninstallation + "," + language;
                        }
                    }
                    else
                    {
                        remainingInstalledLanguages.Add(language);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the facade before removing the event handlers from it.
        /// </summary>
        public void Dispose()
        {
            _facade.Dispose();
            UnSubscribeComponentServiceEvents();
        }

        public List<VersionInfoDto> GetInstalledVersions()
        {
            return _facade.GetInstalledVersions();
        }
        
        /// <summary>
        /// Returns false without calling the facade when no output path is given. Example: id P1,
        /// version 2.0, build 100 writes ComponentList_P1_2.0_100.json inside the given folder.
        /// </summary>
        public bool ExportComponentsToJson(string productId, string productVersion, string productBuild, ProductComponentsStatus productComponentsStatusOptions)
        {
            bool success = false;
            if(!String.IsNullOrEmpty(productComponentsStatusOptions.JsonOutputPath))
            {
                try
                {
                    string outputJsonFileName = "ComponentList_" + productId + "_" + productVersion + "_" + productBuild + ".json";
                    string finalPathForExportingJson = Path.Combine(productComponentsStatusOptions.JsonOutputPath, outputJsonFileName);
                    success = _facade.ExportComponentsToJson(productId, productVersion, productBuild, finalPathForExportingJson);
                }
                catch (Exception e)
                {
                    ErrorMessage(e, Resources.Export_Error);
                    _environmentManager.Exit(-1);
                }
            }
            return success;
        }

        /// <summary>
        /// Always runs pending actions first, because the ignore flag is fixed to false. It then
        /// selects the source, but no product or version is resolved here; the JSON path and build
        /// go to the facade, and ExecuteComponents runs the resulting selection.
        /// </summary>
        public void ImportComponentsFromJson(ImportJson importJson)
        {
            try
            {
                if (RetryPendingActions(false))
                {
                    VerifyAndSetSelectedSource(importJson.Source);
                    _facade.ImportComponentsFromJson(importJson.JsonPath, importJson.Build);
                    _facade.ExecuteComponents();
                    _consoleManager.WriteLine(Resources.InstalllationCompleted);
                }
                else
                {
                    _environmentManager.Exit(-1);
                }
            }
            catch (Exception e)
            {
                ErrorMessage(e, Resources.Installation_Error);
                _environmentManager.Exit(-1);
            }
        }

        /// <summary>
        /// Passes the path and content straight to the facade with no error handling here.
        /// </summary>
        public void ExportLogFileForDigitalSignature(string filePath, string fileContent)
        {
            _facade.ExportLogFileForDigitalSignature(filePath, fileContent);
        }
    }
}
