/*
 * Runs the installer's add-on selection page. When the view loads, it builds a tree from the
 * facade: parent add-ons, available add-ons and cds packages as top-level nodes, with contained
 * components as children. It then copies the facade's install, uninstall and installed flags into
 * the nodes. Each user toggle goes through the facade, then refreshes node status, required disk
 * space per drive, and the Next, Delete and release-notes buttons. Imports from a file dialog, or
 * from a path stored by UpdateExternalComponentPath, run on a background task and rebuild the
 * tree. Navigating next executes components, uninstalls marked cds packages, then shows the EULA
 * view for each package to install and blocks on CdsPackageEulaWaitHandle until it is signalled.
 */
namespace JaldeMex.Installer.ViewModels
{
    using System;
    using Environment = System.Environment;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using JaldeMex.Installer.Engine;
    using JaldeMex.Installer.Engine.Facade;
    using JaldeMex.Installer.Helper;
    using JaldeMex.Installer.Logging;
    using JaldeMex.Installer.Models;
    using JaldeMex.Installer.Translations;
    using JaldeMex.Installer.Utilities;
    using CommunityToolkit.Mvvm.DependencyInjection;
    using CommunityToolkit.Mvvm.Input;

    /// <summary>
    /// AddOn view model class
    /// </summary>
    public class AddOnViewModel : StateViewModel
    {
        /// <summary>
        /// Used to wait while trying to download and unpack the cds package eulas
        /// </summary>
        private EventWaitHandle _cdsPackageEulaWaitHandle;

        /// <summary>
        /// Returns the EventWaitHandle for synchronisation between this and parent thread.
        /// </summary>
        public EventWaitHandle CdsPackageEulaWaitHandle
        {
            // Created on first access and starts unsignalled. As an AutoResetEvent, each Set
            // releases exactly one WaitOne and then resets itself. So NavigateNextLogic needs one
            // signal per cds package it sends to the EULA view. Because creation is lazy, the
            // finalizer's access creates a handle if none was ever made.
            get { return _cdsPackageEulaWaitHandle ?? (_cdsPackageEulaWaitHandle = new AutoResetEvent(false)); }
        }

        /// <summary>
        /// The Tree Nodes used for new Tree View Library
        /// </summary>
        private ObservableCollection<TreeListViewModel> _addOnTreeNodesNew;

        /// <summary>
        /// Contains the sizes of required disk space to install the selected addOns
        /// </summary>
        private Dictionary<string, double> _requiredDiskSpacePerDrive;

        /// <summary>
        /// The selected nodes
        /// </summary>
        private ObservableCollection<TreeListViewModel> _selectedNodeNew;

        /// <summary>
        /// A flag indicating if any operation or background working is running.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// Flag indicating that the delete button is enabled.
        /// </summary>
        private bool _isDeleteBtnEnable;

        /// <summary>
        /// Services injected through the constructor. The facade holds the selected product,
        /// version and component selection that almost every method here reads or changes.
        /// </summary>
        private readonly IFacade _facade;
        private readonly IPopUp _popUp;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly IDispatcherProcess _dispatcherProcess;
        private readonly IDispatcherWrapper _dispatcherWrapper;

        /// <summary>
        /// Flag to enable or disable the import from file for Cds packages
        /// </summary>
        private bool _enableImportFromFile;

        /// <summary>
        /// flag indicating that the release note button has to be shown
        /// </summary>
        private bool _isReleaseNotesBtnEnable;

        /// <summary>
        /// flag indicating that cds packages are supported by the selected product
        /// </summary>
        private bool _areCdsPackagesSupported;

        /// <summary>
        /// Backing fields for the commands
        /// </summary>
        private RelayCommand<object> _selectionChanged;
        /// <summary>
        /// Command backing fields; each getter creates its RelayCommand on first read and reuses it
        /// afterwards.
        /// </summary>
        private RelayCommand<object> _deleteFile;
        private RelayCommand<object> _openCoDeSysStore;
        private RelayCommand<object> _showCoDeSysPackagesProductsCompatibility;
        private RelayCommand<object> _openReleaseNote;
        private RelayCommand<object> _userControlLoaded;
        private RelayCommand<object> _loadContainerSecoFromFile;

        /// <summary>
        /// Backing field for external component path during cli use
        /// </summary>
        private string _externalComponentPath = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddOnViewModel" /> class.
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="popUp"></param>
        /// <param name="fileSystemManager"></param>
        /// <param name="dispatcherProcess"></param>
        /// <param name="dispatcherWrapper"></param>
        public AddOnViewModel(IFacade facade, IPopUp popUp, IFileSystemManager fileSystemManager, IDispatcherProcess dispatcherProcess, IDispatcherWrapper dispatcherWrapper)
        {
            // Navigation and the Next button text are set once here; the button's enabled state is
            // computed later by UpdateTreeNodeStatus and ChangeEnableStatus.
            ShowNavigationView = true;
            _facade = facade;
            _popUp = popUp;
            _fileSystemManager = fileSystemManager;
            _dispatcherProcess = dispatcherProcess;
            _dispatcherWrapper = dispatcherWrapper;
            // The handler writes the user's answer back into the event args, so the facade can
            // read the decision after raising the event. The subscription is removed only in the
            // finalizer.
            _facade.WrongChecksumOrSignatureEvent += Facade_WrongChecksumOrSignatureEvent;
            NextBtnContent = SharedStrings.StartInstallationOrUninstallation;
        }

        /// <summary>
        /// Executes code when the add-on control is loaded
        /// </summary>
        internal void UserControlLoaded(object obj)
        {
            // Initialisation is handed to the dispatcher wrapper's StartNew, so facade queries and
            // tree building run through that wrapper rather than directly in the load callback.
            _dispatcherWrapper.StartNew(
                () =>
                {
                    InitAddOnViewModel();
                });
        }

        /// <summary>
        /// Chooses one of three paths: a product is already selected, a command-line import path
        /// was stored, or neither. Every path ends with IsBusy false and ChangeEnableStatus(true).
        /// </summary>
        internal void InitAddOnViewModel()
        {
            // A fresh empty selection, so a node chosen during an earlier visit does not stay
            // selected. Until the user clicks a node, indexing [0] in the button helpers throws,
            // and their catch blocks leave the buttons disabled.
            SelectedNodeNew = new ObservableCollection<TreeListViewModel>();

            // Setting IsBusy to true also calls ChangeEnableStatus(false), which disables Back,
            // Next and import while the tree is loading.
            IsBusy = true;
            IsDeleteBtnEnable = false;
            IsReleaseNoteBtnEnable = false;

            if (_facade.GetSelectedProduct()?.Name != null)
            {
                CreateTreeView();
                // Dependencies of installed components are selected in the facade before
                // UpdateTreeNodeStatus, so the nodes pick up the flags this call adds.
                _facade.AutoSelectInstalledComponentsDependencies(_facade.GetSelectedVersion().Label);
                UpdateTreeNodeStatus();

                IsBusy = false;
                // Re-enables Back and import. Next keeps the value UpdateTreeNodeStatus computed,
                // because ChangeEnableStatus only ANDs it with true.
                ChangeEnableStatus(true);

                AreCdsPackagesSupported = _facade.GetSelectedVersion().AreCdsPackagesSupported;
            }
            // Edge case for external component support for cli:
            else if (_externalComponentPath != string.Empty)
            {
                // The command-line import passes true for the minimum-product-requirement check,
                // while the file dialog import passes false.
                var response = ImportExternalComponent(_externalComponentPath, true);
                // Blocks until the background import has finished, so the continuation below sees
                // a completed task and its Result.
                response.Wait();

                response.ContinueWith((output) =>
                {
                    // If the import left no version selected, the page returns to the landing
                    // state instead of showing an empty tree.
                    if (_facade.GetSelectedVersion()?.Label != null)
                    {
                        if (!string.IsNullOrEmpty(response.Result))
                        {
                            CreateTreeView();
                            UpdateTreeNodeStatus();
                            AreCdsPackagesSupported = _facade.GetSelectedVersion().AreCdsPackagesSupported;
                        }
                    }
                    else
                    {
                        StateService.SwitchState<LandingViewModel>();
                    }

                    IsBusy = false;
                    ChangeEnableStatus(true);
                });
            }
            // Edge case done.
            else
            {
                // No product and no stored path: nothing is built, and only the busy state and
                // buttons are reset.
                IsBusy = false;
                ChangeEnableStatus(true);
            }
        }

        /// <summary>
        /// Gets or sets the list of available AddOn tree nodes containing all information for the node
        /// </summary>
        public ObservableCollection<TreeListViewModel> AddOnTreeNodesNew
        {
            get
            {
                return _addOnTreeNodesNew;
            }

            set
            {
                _addOnTreeNodesNew = value;
                RaisePropertyChanged(nameof(AddOnTreeNodesNew));
            }
        }

        /// <summary>
        /// Creates the TreeView with the selected version and corresponding AddOns and SubAddOns
        /// </summary>
        internal void CreateTreeView()
        {
            // Fills the list in three passes: parent add-ons, then available add-ons, then cds
            // packages. Before each add, IsTreeNodeExisting is checked, so when labels repeat
            // across sources, the first pass to produce a label wins. Later entries with the same
            // label, including their children, are dropped.
            var addOnTreeNodesList = new List<TreeListViewModel>();

            var parentAddOns = _facade.GetParentAddOns();
            var addOns = _facade.GetAvailableAddOns();
            var cdsPackages = _facade.GetCdsPackagesForSelectedProduct();

            foreach (var parentAddOn in parentAddOns)
            {
                var createdNode = CreateTreeNode(parentAddOn, parentAddOn.IsAddOn);

                if (!IsTreeNodeExisting(createdNode.Label, addOnTreeNodesList))
                {
                    addOnTreeNodesList.Add(createdNode);

                    // Last() is the node just added. The whole list is passed along so
                    // CreateChildTreeNodes can look that node up by label and use it as the
                    // children's parent.
                    addOnTreeNodesList.Last().Children = CreateChildTreeNodes(
                        addOnTreeNodesList.Last().Label,
                        _facade.GetChildContainerComponents(addOnTreeNodesList.Last().Label),
                        addOnTreeNodesList);
                }
            }

            foreach (var addOn in addOns)
            {
                var createdNode = CreateTreeNode(addOn);

                if (!IsTreeNodeExisting(createdNode.Label, addOnTreeNodesList))
                {
                    addOnTreeNodesList.Add(createdNode);

                    // Plain add-ons take their children from their own ContainedComponents,
                    // whereas parent add-ons ask the facade via GetChildContainerComponents.
                    addOnTreeNodesList.Last().Children = CreateChildTreeNodes(
                        addOn.Label,
                        addOn.ContainedComponents,
                        addOnTreeNodesList);
                }
            }

            foreach (var cdsPackage in cdsPackages)
            {
                // A package without a display name shows its Name instead; the DTO is changed in
                // place before the node is created.
                cdsPackage.DisplayName = string.IsNullOrEmpty(cdsPackage.DisplayName) ? cdsPackage.Name : cdsPackage.DisplayName;
                // Cds packages are forced to true, so their node's last constructor argument is
                // true whatever the DTO's IsAddOn says. They get no children.
                var createdNode = CreateTreeNode(cdsPackage, true);

                if (!IsTreeNodeExisting(createdNode.Label, addOnTreeNodesList))
                {
                    addOnTreeNodesList.Add(createdNode);
                }
            }

            // Replaces the whole collection in one assignment, which raises a single property
            // change. All node flags start fresh, and UpdateTreeNodeStatus must run afterwards to
            // fill them.
            AddOnTreeNodesNew = new ObservableCollection<TreeListViewModel>(addOnTreeNodesList);
        }

        /// <summary>
        /// Converts the byte size to gibibytes; for example, 536870912 bytes divided by 1024 three
        /// times gives 0.5. Top-level nodes get an empty TreeListViewModel as their parent
        /// placeholder. The last argument is true for cds packages and for add-ons.
        /// </summary>
        private TreeListViewModel CreateTreeNode(ComponentInfoDto component, bool isCdsPackage = false)
        {
            return new TreeListViewModel(
                component.DisplayName,
                component.Version,
                component.Build,
                component.Label,
                component.Description,
                component.Requirements,
                component.UncompressedSize / 1024f / 1024f / 1024f,
                new List<TreeListViewModel>(),
                new TreeListViewModel(),
                isCdsPackage || component.IsAddOn);
        }

        /// <summary>
        /// A null or empty label is reported as absent, so nodes without a label are always
        /// appended and never deduplicated. Otherwise, labels are matched by exact string equality.
        /// </summary>
        internal bool IsTreeNodeExisting(string componentLabel, List<TreeListViewModel> addOnTreeNodes)
        {
            if (string.IsNullOrEmpty(componentLabel))
            {
                return false;
            }

            var matchingChildComponents = addOnTreeNodes.Count(x => x.Label == componentLabel);

            return matchingChildComponents > 0;

        }

        /// <summary>
        /// Precondition: a node whose label equals componentLabel must already be in
        /// addOnTreeNodes. First throws if none exists, which is why CreateTreeView adds the parent
        /// before calling this. A null childComponents throws on Count. An empty list returns no
        /// children.
        /// </summary>
        private List<TreeListViewModel> CreateChildTreeNodes(string componentLabel, List<ComponentInfoDto> childComponents, List<TreeListViewModel> addOnTreeNodes)
        {
            var childnodeList = new List<TreeListViewModel>();
            if (childComponents.Count > 0)
            {
                foreach (var childComponent in childComponents)
                {
                    childnodeList.Add(
                        new TreeListViewModel(
                            childComponent.DisplayName,
                            childComponent.Version,
                            childComponent.Build,
                            childComponent.Label,
                            childComponent.Description,
                            childComponent.Requirements,
                            childComponent.UncompressedSize / 1024f / 1024f / 1024f,
                            new List<TreeListViewModel>(),
                            addOnTreeNodes.First(x => x.Label == componentLabel),
                            childComponent.IsAddOn));
                }
            }

            return childnodeList;
        }

        /// <summary>
        /// Handles two argument kinds. A ListNode from the tree control only changes which node is
        /// highlighted and refreshes the buttons. A TreeListViewModel toggles that component's
        /// selection in the facade.
        /// </summary>
        internal void NewComponentSelectionChanged(object obj)
        {
            if (obj is JaldeMex.BrandIdentity.Controls.ListNode item)
            {
                // A runtime cast through object; it throws InvalidCastException if the control's
                // AssociatedNode is not a TreeListViewModel. The selection always holds exactly
                // this one node.
                SelectedNodeNew = new ObservableCollection<TreeListViewModel> { (TreeListViewModel)(object)item.AssociatedNode };

                ChangeDeleteBtnVisibility();

                ChangeReleaseNotesBtnVisibility();
            }
            else
            {
                if (obj == null)
                {
                    return;
                }

                // Any other non-null argument is cast directly, so an unexpected type throws here.
                var clickedNode = (TreeListViewModel)obj;

                // Same test as IsSelected. Installed and not marked for removal, or marked for
                // install, counts as selected and gets unselected. Example: an installed node
                // unselected becomes IsUninstall true; a not-installed node marked for install
                // becomes IsInstall false, IsUninstall false.
                if ((clickedNode.IsInstalled && !clickedNode.IsUninstall) || clickedNode.IsInstall)
                {
                    _facade.UnselectComponent(_facade.GetSelectedVersion().Label, clickedNode.Label);
                    clickedNode.IsInstall = false;
                    clickedNode.IsUninstall = clickedNode.IsInstalled;
                }
                else
                {
                    // Selecting an installed node that was marked for removal clears both flags,
                    // because IsInstall becomes false for already installed components. A
                    // not-installed node becomes IsInstall true.
                    _facade.SelectComponent(_facade.GetSelectedVersion().Label, clickedNode.Label, false);
                    clickedNode.IsInstall = !clickedNode.IsInstalled;
                    clickedNode.IsUninstall = false;
                }

                // Next is allowed when the facade reports executable work, or when any top-level
                // cds package node carries a pending install or uninstall flag. Child nodes are
                // not counted.
                EnableNextBtn = _facade.IsExecutionPossible() || AddOnTreeNodesNew.Count(x => _facade.IsComponentCdsPackage(x.Label) && (x.IsInstall || x.IsUninstall)) > 0;

                // For non-cds nodes, UpdateTreeNodeStatus overwrites the flags just set with the
                // facade's values. Cds nodes keep the IsInstall and IsUninstall set here, and
                // NavigateNextLogic later reads those flags.
                UpdateTreeNodeStatus();
                ChangeDeleteBtnVisibility();
                ChangeReleaseNotesBtnVisibility();
            }
        }

        /// <summary>
        /// Contains the disk space of the required disk space to install the selected addons
        /// </summary>
        public Dictionary<string, double> RequiredDiskSpacePerDrive
        {
            get
            {
                return _requiredDiskSpacePerDrive;
            }

            set
            {
                _requiredDiskSpacePerDrive = value;
                RaisePropertyChanged(nameof(RequiredDiskSpacePerDrive));
            }
        }

        /// <summary>
        /// Updates the status for the Addon selection (used for TreeListViev lib)
        /// </summary>
        internal void UpdateTreeNodeStatus()
        {
            // Initialize to false to avoid invalid states, value is set for AddOns/CdsPackages below.
            EnableNextBtn = false;

            // EnableNextBtn is cleared before the try, so if any step throws, Next stays disabled
            // and the exception is only logged.
            try
            {
                // The facade's component list for the selected version is the source of truth for
                // every non-cds node.
                var addOns = _facade.GetSelectedVersion().Components;

                foreach (var parentAddOn in AddOnTreeNodesNew)
                {
                    if (_facade.IsComponentCdsPackage(parentAddOn.Label))
                    {
                        // Installed state for cds packages comes from the facade, but IsSelected
                        // combines it with the node's own install and uninstall flags.
                        parentAddOn.IsInstalled = _facade.IsCdsPackageForSelectedProductInstalled(parentAddOn.Label);
                        parentAddOn.IsSelected = (parentAddOn.IsInstalled && !parentAddOn.IsUninstall) || parentAddOn.IsInstall;
                    }
                    else
                    {
                        // Only top-level nodes and their direct children are updated, matching the
                        // two levels CreateTreeView builds.
                        UpdateComponentStatus(parentAddOn, addOns);
                        foreach (var childAddOn in parentAddOn.Children)
                        {
                            UpdateComponentStatus(childAddOn, addOns);
                        }
                    }
                }

                // Disk space is recomputed on every status refresh, so it follows each selection
                // change.
                UpdateRequiredInstallSpace();

                EnableNextBtn = _facade.IsExecutionPossible() || AddOnTreeNodesNew.Count(x => _facade.IsComponentCdsPackage(x.Label) && (x.IsInstall || x.IsUninstall)) > 0;
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Builds a new dictionary from the facade's per-drive byte counts converted to gibibytes;
        /// for example, 3221225472 bytes becomes 3.0. Assigning a new instance each time makes the
        /// setter raise a change notification.
        /// </summary>
        internal void UpdateRequiredInstallSpace()
        {
            var response = _facade.GetRequiredSpace();

            Dictionary<string, double> helpDict = new Dictionary<string, double>();

            foreach (var item in response.RequiredDiskSpacePerDrive)
            {
                helpDict.Add(item.Key, item.Value / 1024f / 1024f / 1024f);
            }

            RequiredDiskSpacePerDrive = helpDict;
        }

        /// <summary>
        /// Copies the facade's flags for the DTO whose label matches the node. Nodes with no
        /// matching DTO, such as cds packages, keep their current flags.
        /// </summary>
        internal void UpdateComponentStatus(TreeListViewModel addOnTreeNode, IReadOnlyCollection<ComponentInfoDto> components)
        {
            // If there is no matching componentInfoDto then do not try to update it
            if (components.Count(x => x.Label.Equals(addOnTreeNode.Label)) == 0)
            {
                return;
            }

            var component = components.First(x => x.Label.Equals(addOnTreeNode.Label));

            addOnTreeNode.IsInstall = component.IsInstall;
            addOnTreeNode.IsInstalled = component.IsInstalled;
            addOnTreeNode.IsUninstall = component.IsUninstall;
            addOnTreeNode.IsDependency = component.IsDependency;
            addOnTreeNode.IsAddOn = component.IsAddOn;
            // Example: installed true, uninstall true, install false gives IsSelected false, so a
            // node pending removal shows as unchecked.
            addOnTreeNode.IsSelected = (addOnTreeNode.IsInstalled && !addOnTreeNode.IsUninstall) || addOnTreeNode.IsInstall;
        }

        /// <summary>
        /// The node the button handlers act on. Only index 0 is ever read, and
        /// NewComponentSelectionChanged stores a single node.
        /// </summary>
        public ObservableCollection<TreeListViewModel> SelectedNodeNew
        {
            get
            {
                return _selectedNodeNew;
            }

            set
            {
                _selectedNodeNew = value;
                RaisePropertyChanged(nameof(SelectedNodeNew));
            }
        }

        /// <summary>
        /// Disables the button first, so every early return or caught exception leaves delete
        /// disabled. Installed nodes are never deletable. Any non-installed cds package is. Other
        /// nodes qualify only if they are parent add-ons and the facade allows deletion.
        /// </summary>
        internal void ChangeDeleteBtnVisibility()
        {
            try
            {
                IsDeleteBtnEnable = false;

                if (SelectedNodeNew?[0] == null || SelectedNodeNew[0].IsInstalled)
                {
                    return;
                }

                if (_facade.IsComponentCdsPackage(SelectedNodeNew[0].Label))
                {
                    IsDeleteBtnEnable = true;
                    return;
                }

                // Plain available add-ons and child components are not parent add-ons, so they
                // return here with delete disabled.
                if (_facade.GetParentAddOns().Count(x => x.Label == SelectedNodeNew[0].Label) == 0)
                {
                    return;
                }

                IsDeleteBtnEnable = _facade.IsAddOnDeletionPossible(SelectedNodeNew[0].Label);
            }
            catch (Exception ex)
            {
                IsDeleteBtnEnable = false;
                UpdateLog.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Enables the release notes button if a component is selected.
        /// </summary>
        internal void ChangeReleaseNotesBtnVisibility()
        {
            // Release notes are offered for any selected node, installed or not. A null collection
            // or null first entry disables the button, and an index exception is caught and
            // logged.
            try
            {
                IsReleaseNoteBtnEnable = false;

                if (SelectedNodeNew?[0] == null)
                {
                    return;
                }

                IsReleaseNoteBtnEnable = true;
            }
            catch (Exception ex)
            {
                IsReleaseNoteBtnEnable = false;
                UpdateLog.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Deletes an Addon based on the selection method of the new libraray
        /// </summary>
        internal void DeleteAddOnNew(object obj)
        {
            // Repeats the null and installed guards, then deletes by kind: cds packages are
            // removed from the selected product, and everything else goes through DeleteAddOn.
            try
            {
                if (SelectedNodeNew?[0] == null)
                {
                    return;
                }

                // Cant remove installed components
                if (SelectedNodeNew[0].IsInstalled)
                {
                    return;
                }

                if (_facade.IsComponentCdsPackage(SelectedNodeNew[0].Label))
                {
                    _facade.RemoveCdsPackageFromSelectedProduct(SelectedNodeNew[0].Label);
                }
                else
                {
                    _facade.DeleteAddOn(SelectedNodeNew[0].Label);
                }

                EnableNextBtn = _facade.IsExecutionPossible() || AddOnTreeNodesNew.Count(x => _facade.IsComponentCdsPackage(x.Label) && (x.IsInstall || x.IsUninstall)) > 0;
                // The confirmation is shown before the tree is rebuilt, so the deleted node is
                // still visible while the message is open.
                _popUp.Info(AddOnStrings.AddonFileDeleted, MessageBoxOption.Ok);

                // A rebuild and status refresh drop the deleted entry. Both buttons are then
                // disabled, because the old selection no longer matches a node in the new tree.
                CreateTreeView();
                UpdateTreeNodeStatus();
                IsDeleteBtnEnable = false;
                IsReleaseNoteBtnEnable = false;
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Is fired when there is a checksum or signature inconsistency.
        /// Lets the user choose whether they want to continue the update despite the
        /// warnings or if they want to abort the update.
        /// </summary>
        /// <param name="sender">Introductory Information about object which fired the event</param>
        /// <param name="e">Introductory Information about the event and its arguments</param>
        internal void Facade_WrongChecksumOrSignatureEvent(object sender, WrongChecksumOrSignatureEventArgs e)
        {
            // The component name is prefixed directly to the localised question text.
            var message = e.ComponentName + SharedStrings.ComponentDoesNotContainValidSignatureAskUserToContinue;

            // Only an explicit Yes sets IsSignatureIgnoredByUser to true; any other answer leaves
            // it false. The popup blocks the thread that raised the event until the user answers.
            e.IsSignatureIgnoredByUser = _popUp.Warning(message, MessageBoxOption.YesNo) == MessageBoxResult.Yes ? true : false;
        }
        /// <summary>
        /// Indicates if the import from file option is enabled
        /// </summary>
        public bool EnableImportFromFileOption
        {
            get
            {
                return _enableImportFromFile;
            }

            set
            {
                _enableImportFromFile = value;
                this.RaisePropertyChanged(nameof(EnableImportFromFileOption));
            }
        }
        /// <summary>
        /// Bound by the view to the delete button; ChangeDeleteBtnVisibility and DeleteAddOnNew are
        /// the only code here that sets it.
        /// </summary>
        public bool IsDeleteBtnEnable
        {
            get
            {
                return _isDeleteBtnEnable;
            }

            set
            {
                _isDeleteBtnEnable = value;
                RaisePropertyChanged(nameof(IsDeleteBtnEnable));
            }
        }

        /// <summary>
        /// The property, which indicates if the release notes button has to be
        /// displayed or not.
        /// </summary>
        public bool IsReleaseNoteBtnEnable
        {
            get
            {
                return _isReleaseNotesBtnEnable;
            }

            set
            {
                _isReleaseNotesBtnEnable = value;
                RaisePropertyChanged(nameof(IsReleaseNoteBtnEnable));
            }
        }

        /// <summary>
        /// Indicates if the selected product supports cds packages
        /// </summary>
        public bool AreCdsPackagesSupported
        {
            get
            {
                return _areCdsPackagesSupported;
            }

            set
            {
                _areCdsPackagesSupported = value;
                RaisePropertyChanged(nameof(AreCdsPackagesSupported));
            }
        }

        /// <summary>
        /// Asynchronously imports an external component.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private Task<string> ImportExternalComponent(string path, bool checkIfMinProductReqFullFilledOrNot)
        {
            // Runs the import on a task scheduled by Task.Factory.StartNew. Its result is the
            // error message from InternalImportExternalComponent, or null.
            return Task<string>.Factory.StartNew(() => InternalImportExternalComponent(path, checkIfMinProductReqFullFilledOrNot));
        }

        /// <summary>
        /// Imports a cds package or an external component and returns the error message, if any.
        /// </summary>
        internal string InternalImportExternalComponent(string path, bool checkIfMinProductReqFullFilledOrNot)
        {
            // Stays null on the cds package branch, so a package import reaches the tree rebuild
            // even after it failed, with its error popup already shown.
            string errMessage = null;
            // The kind is chosen by whether the path contains ".package" anywhere, not by its
            // extension. Every other path is imported as an external component.
            if (path.Contains(".package"))
            {
                try
                {
                    _facade.ImportCdsPackageForSelectedProduct(path);
                }
                catch (Exception ex)
                {
                    UpdateLog.Error(ex.ToString());
                    _popUp.Error(AddOnStrings.ImportWasNotSuccessful + " " + ex.Message, MessageBoxOption.Ok);
                }
            }
            else
            {
                // The FileInfo is only used for its Name, to derive the release-notes folder.
                var container = new FileInfo(path);
                errMessage = _facade.ImportExternalComponent(path, checkIfMinProductReqFullFilledOrNot);
                //Extract release note link
                try
                {
                    // The release-notes folder is named after the file without extension; for
                    // example, "Tools.seco" gives "Tools".
                    string foldername = Path.GetFileNameWithoutExtension(container.Name);
                    string addOnFolderpath = _facade.GetAddOnReleaseNotesPath(foldername);
                    _facade.ExtractAddOnReleaseNotesPath(path, addOnFolderpath);
                }
                catch (Exception)
                {
                    // ignored because this is an optional step and we do not want to block the AddOn install if the release notes extraction fails
                }
            }

            // A non-empty error message is shown, and the tree is left as it was. Otherwise, the
            // tree is rebuilt so the imported component appears.
            if (!string.IsNullOrEmpty(errMessage))
            {
                _popUp.Info(errMessage, MessageBoxOption.Ok);
            }
            else
            {
                this.CreateTreeView();
                this.UpdateTreeNodeStatus();
            }

            return errMessage;
        }

        /// <summary>
        /// View model selection changed command object
        /// </summary>
        public RelayCommand<object> SelectionChanged
        {
            get
            {
                // Bound to the tree's selection event; both ListNode highlights and node toggles
                // arrive through this one command.
                return _selectionChanged ?? (_selectionChanged = new RelayCommand<object>(NewComponentSelectionChanged));
            }

            set
            {
                _selectionChanged = value;
            }
        }

        /// <summary>
        /// View model delete file command object
        /// </summary>
        public RelayCommand<object> DeleteFile
        {
            get
            {
                return _deleteFile ?? (_deleteFile = new RelayCommand<object>(DeleteAddOnNew));
            }
            set
            {
                _deleteFile = value;
            }
        }

        /// <summary>
        /// View model button action
        /// </summary>
        public RelayCommand<object> OpenCoDeSysStore
        {
            get
            {
                return _openCoDeSysStore ?? (_openCoDeSysStore = new RelayCommand<object>(OpenCoDeSysStoreHandler));
            }
            set
            {
                _openCoDeSysStore = value;
            }
        }

        /// <summary>
        /// View model For Codesys Packages Products compatibility button action
        /// </summary>
        public RelayCommand<object> ShowCoDeSysPackagesProductsCompatibility
        {
            get => _showCoDeSysPackagesProductsCompatibility ??
                    (_showCoDeSysPackagesProductsCompatibility = new RelayCommand<object>(ShowCoDeSysPackagesProductsCompatibilityHandler));
            set
            {
                _showCoDeSysPackagesProductsCompatibility = value;
            }
        }

        /// <summary>
        /// View model command object to open the Release Notes
        /// </summary>
        public RelayCommand<object> OpenReleaseNote
        {
            get
            {
                return _openReleaseNote ?? (_openReleaseNote = new RelayCommand<object>(OpenReleaseNoteHandler));
            }

            set
            {
                _openReleaseNote = value;
            }
        }

        /// <summary>
        /// This method opens the CoDeSys store, needed to purchase cds packages.
        /// </summary>
        /// <param name="obj"></param>
        private void OpenCoDeSysStoreHandler(object obj)
        {
            // Does nothing when the selected version has no store address configured.
            var selectedVersion = _facade.GetSelectedVersion();
            if (selectedVersion.CdsStoreServer != null)
            {
                Process.Start(selectedVersion.CdsStoreServer);
            }
        }

        /// <summary>
        /// handler method for showing the message list of supported cds packages for the selected product
        /// </summary>
        /// <param name="obj"></param>
        internal void ShowCoDeSysPackagesProductsCompatibilityHandler(object obj)
        {
            // The dialog is built and opened through the dispatcher wrapper's Invoke. For
            // supported packages A and B, the text is the heading, a blank line, then A and B on
            // separate lines.
            _dispatcherWrapper.Invoke(() =>
            {

                var selectedVersion = _facade.GetSelectedVersion();
                var supportedCdsPackages = AddOnStrings.CodesysPackagesProductsCompatibilityInformation + Environment.NewLine;
                foreach (var elem in selectedVersion.SupportedCdsPackages)
                {
                    supportedCdsPackages += Environment.NewLine;
                    supportedCdsPackages += elem;
                }
                _popUp.OpenDialog(supportedCdsPackages, SharedStrings.Info, SharedStrings.OkButtonText, null);
            });
        }

        /// <summary>
        /// This method opens the release notes of an addon
        /// </summary>
        /// <param name="obj"></param>
        internal void OpenReleaseNoteHandler(object obj)
        {
            // Local release notes are opened first. If the folder is missing or empty, they are
            // downloaded, and the folder is opened only if the download reports success and
            // produced files. A failed download shows nothing.
            var selectedComponent = SelectedNodeNew;

            if (selectedComponent?[0] != null)
            {
                var releaseNotesPath = _facade.GetAddOnReleaseNotesPath(selectedComponent[0].Label);

                // Normal Release note for add on
                if (_fileSystemManager.DirectoryExists(releaseNotesPath) && _fileSystemManager.DirectoryGetFiles(releaseNotesPath).Length > 0)
                {
                    OpenReleaseNoteFolder(releaseNotesPath);
                }
                else if (_facade.DownloadAddOnReleaseNotes(selectedComponent[0].Label))
                {
                    // After a successful download, only the file count is checked; the directory
                    // is assumed to exist.
                    if (_fileSystemManager.DirectoryGetFiles(releaseNotesPath).Length > 0)
                    {
                        OpenReleaseNoteFolder(releaseNotesPath);
                    }
                    else
                    {
                        _popUp.Info("There are no Release notes for this AddOn.", MessageBoxOption.Ok);
                    }
                }
            }
        }

        internal void OpenReleaseNoteFolder(string releaseNotesPath)
        {
            bool showOnlyFiles = true;
            _dispatcherProcess.StartProcess(releaseNotesPath, showOnlyFiles);
        }

        /// <summary>
        /// Gets or sets a value indicating if there is an ongoing operation.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                // Every assignment also sets the enable status to the opposite of busy, so busy
                // periods disable Back, Next and import.
                _isBusy = value;

                ChangeEnableStatus(!_isBusy);

                this.RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// View model control loaded command object
        /// </summary>
        public RelayCommand<object> ControlLoaded
        {
            get
            {
                return _userControlLoaded ?? (_userControlLoaded = new RelayCommand<object>(UserControlLoaded));
            }
            set
            {
                _userControlLoaded = value;
            }
        }
        protected override async Task NavigateNext()
        {
            await NavigateNextLogic();
        }
        internal async Task NavigateNextLogic()
        {
            // Next is disabled at once and is not re-enabled anywhere in this method.
            EnableNextBtn = false;

            var installableCdsPackages = new List<string>();
            var uninstallableCdsPackages = new List<string>();

            // Pending cds package actions are read from the top-level node flags on the calling
            // thread, before the background work starts.
            foreach (var parentAddOn in AddOnTreeNodesNew)
            {
                if (_facade.IsComponentCdsPackage(parentAddOn.Label))
                {
                    if (parentAddOn.IsInstall)
                    {
                        installableCdsPackages.Add(parentAddOn.Label);
                    }

                    if (parentAddOn.IsUninstall)
                    {
                        uninstallableCdsPackages.Add(parentAddOn.Label);
                    }
                }
            }
            // The remaining steps run on a background task that the caller awaits, so the blocking
            // WaitOne below does not block the calling thread.
            await Task.Factory.StartNew(
                () =>
                {
                    // Component execution comes first. If it fails, the page switches to the
                    // recovery state, but the cds uninstall and install steps below still run.
                    if (_facade.IsExecutionPossible())
                    {
                        try
                        {
                            _facade.ExecuteComponents();
                        }
                        catch (Exception ex)
                        {
                            UpdateLog.Error(ex.ToString());
                            _popUp.Error(SharedStrings.InstallationWasNotSuccessful + " " + ex.Message, MessageBoxOption.Ok);
                            StateService.SwitchState<RecoveryComponentViewModel>();
                        }
                    }

                    // Workload uninstallation
                    if (uninstallableCdsPackages.Any())
                    {
                        try
                        {
                            _facade.UninstallCdsPackagesFromSelectedProduct(uninstallableCdsPackages);
                        }
                        catch (Exception ex)
                        {
                            UpdateLog.Error(ex.ToString());
                            _popUp.Error(SharedStrings.InstallationWasNotSuccessful + " " + ex.Message, MessageBoxOption.Ok);
                            StateService.SwitchState<RecoveryComponentViewModel>();
                        }
                    }

                    // Workload installation
                    if (!installableCdsPackages.Any())
                    {
                        return;
                    }
                    // Each package to install makes the EULA view the current state and then
                    // blocks on the wait handle. The next package is shown only after the handle
                    // is signalled, and without a signal the awaited task never completes.
                    foreach (var cdsPackageLabel in installableCdsPackages)
                    {
                        Ioc.Default.GetService<EulaViewModel>().IsCdsPackage = true;
                        Ioc.Default.GetService<EulaViewModel>().CdsPackageLabel = cdsPackageLabel;
                        StateViewModel.StateService.State = Ioc.Default.GetService<EulaViewModel>();
                        CdsPackageEulaWaitHandle.WaitOne();
                    }
                });
        }

        public override void Cleanup()
        {
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes this instance. It detaches from the
        /// facade event, closes the wait handle (creating one first if none existed) and clears the
        /// facade's component selection.
        /// </summary>
        ~AddOnViewModel()
        {
            _facade.WrongChecksumOrSignatureEvent -= Facade_WrongChecksumOrSignatureEvent;
            CdsPackageEulaWaitHandle.Close();
            _cdsPackageEulaWaitHandle = null;
            _facade.CleanUpSelection();
        }

        /// <summary>
        /// Back and import follow the status directly, but Next can only be turned off here. For
        /// example, status true with Next false keeps Next false, and status false always disables
        /// Next.
        /// </summary>
        internal void ChangeEnableStatus(bool status)
        {
            EnableBackBtn = status;
            EnableNextBtn = status && EnableNextBtn;
            EnableImportFromFileOption = status;
        }
        /// <summary>
        /// Marks the page busy while the dialog is open. Both .seco and .package files are offered
        /// only when the selected version supports cds packages.
        /// </summary>
        private void FromFile(object obj)
        {
            IsBusy = true;
            System.Windows.Forms.OpenFileDialog fileDlg;
            if (_facade.GetSelectedVersion().AreCdsPackagesSupported)
            {
                fileDlg = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "SECO and CDS Package files (*.seco;*.package)|*.seco;*.package"
                };
            }
            else
            {
                fileDlg = new System.Windows.Forms.OpenFileDialog
                {
                    DefaultExt = ".seco",
                    Filter = "SECO files|*.seco"
                };
            }

            if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The continuation clears busy after the import finishes, whether or not it
                // returned an error. A cancelled dialog clears busy directly.
                ImportExternalComponent(fileDlg.FileName, false).ContinueWith((output) =>
                {
                    IsBusy = false;
                });
            }
            else
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// View model command object to import a component from a file
        /// </summary>
        public RelayCommand<object> LoadContainerSecoFromFile
        {
            get
            {
                return _loadContainerSecoFromFile ?? (_loadContainerSecoFromFile = new RelayCommand<object>(FromFile));
            }
            set
            {
                _loadContainerSecoFromFile = value;
            }
        }

        /// <summary>
        /// Stores the command-line import path. It takes effect only if it is set before
        /// InitAddOnViewModel runs and no product is selected at that point.
        /// </summary>
        public void UpdateExternalComponentPath(string externalComponentPath)
        {
            _externalComponentPath = externalComponentPath;
        }
    }
}
