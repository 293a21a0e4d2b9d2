/*
 * Drives the customize page of the selected version. Every toggle the user makes is passed to the
 * engine facade, and UpdateSelection then reads back the sets, the components, the required disk
 * space and whether execution is possible. The facade therefore holds the real selection, and this
 * class mirrors it for binding. UserControlLoaded must run first, because it fills
 * SelectedVersion, the language lists and the drives that the handlers and properties rely on.
 * Errors while loading are logged and shown in a pop-up, and NavigateNext hands control to the
 * license page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;

namespace JaldeMex.Installer.ViewModels
{
    /// <summary>
    /// The customize page: the sets, components, languages, installation folders and help languages of the selected version.
    /// Next goes on to the license agreement, which starts the execution.
    /// </summary>
    public class FeatureSelectionViewModel : StateViewModel
    {
        /// <summary>
        /// The facade owns the selection state: every setter and handler here writes to it and then
        /// re-reads, instead of changing the bound lists directly.
        /// </summary>
        private readonly IFacade _facade;
        private readonly IPopUp _popUp;
        private VersionInfoDto _selectedVersion;
        private ObservableCollection<SetInfoDto> _sets;
        private ObservableCollection<ComponentInfoDto> _components;
        private ObservableCollection<string> _selectedLanguages;
        private ObservableCollection<string> _selectedHelpLanguages;
        /// <summary>
        /// UserControlLoaded fills the help languages, the selected help languages and the download
        /// path only when the version offers online help; otherwise they keep their previous
        /// values.
        /// </summary>
        private List<string> _helpLanguages;
        private IReadOnlyCollection<string> _drives;
        private Dictionary<string, double> _requiredDiskSpacePerDrive;
        private string _additionalComponentsDrive;
        private string _defaultLanguage;
        private string _helpDownloadPath;
        private RelayCommand _viewLoaded;
        private RelayCommand<object> _setSelectionChanged;
        private RelayCommand<object> _componentSelectionChanged;
        private RelayCommand<object> _languageSelectionChanged;
        private RelayCommand<object> _helpLanguageSelectionChanged;

        public FeatureSelectionViewModel(IFacade facade, IPopUp popUp)
        {
            _facade = facade;
            _popUp = popUp;
            NextBtnContent = SharedStrings.StartInstallationOrUninstallation;
        }

        /// <summary>
        /// Each command is created on first access and reused afterwards, so bindings always get
        /// the same instance.
        /// </summary>
        public RelayCommand ViewLoaded => _viewLoaded ?? (_viewLoaded = new RelayCommand(UserControlLoaded));

        /// <summary>
        /// Toggles a set (<see cref="SetInfoDto"/>): selected for installation or uninstallation, or back.
        /// </summary>
        public RelayCommand<object> SetSelectionChanged => _setSelectionChanged ?? (_setSelectionChanged = new RelayCommand<object>(SetChanged));

        /// <summary>
        /// Toggles a component (<see cref="ComponentInfoDto"/>) like the add-on page does.
        /// </summary>
        public RelayCommand<object> ComponentSelectionChanged => _componentSelectionChanged ?? (_componentSelectionChanged = new RelayCommand<object>(ComponentChanged));

        /// <summary>
        /// Toggles a language code of <see cref="Languages"/>.
        /// </summary>
        public RelayCommand<object> LanguageSelectionChanged => _languageSelectionChanged ?? (_languageSelectionChanged = new RelayCommand<object>(LanguageChanged));

        /// <summary>
        /// Toggles a language of <see cref="HelpLanguages"/> for the offline help.
        /// </summary>
        public RelayCommand<object> HelpLanguageSelectionChanged => _helpLanguageSelectionChanged ?? (_helpLanguageSelectionChanged = new RelayCommand<object>(HelpLanguageChanged));

        public VersionInfoDto SelectedVersion
        {
            get => _selectedVersion;
            set
            {
                _selectedVersion = value;
                RaisePropertyChanged(nameof(SelectedVersion));
            }
        }

        public ObservableCollection<SetInfoDto> Sets
        {
            get => _sets;
            set
            {
                _sets = value;
                RaisePropertyChanged(nameof(Sets));
            }
        }

        public ObservableCollection<ComponentInfoDto> Components
        {
            get => _components;
            set
            {
                _components = value;
                RaisePropertyChanged(nameof(Components));
            }
        }

        /// <summary>
        /// The languages of the version: code and name.
        /// </summary>
        public Dictionary<string, string> Languages => SelectedVersion?.AvailableLanguages;

        public ObservableCollection<string> SelectedLanguages
        {
            get => _selectedLanguages;
            set
            {
                _selectedLanguages = value;
                RaisePropertyChanged(nameof(SelectedLanguages));
            }
        }

        public string DefaultLanguage
        {
            get => _defaultLanguage;
            set
            {
                _defaultLanguage = value;
                // Besides storing the value, the setter forwards it to the engine.
                // UserControlLoaded writes the field directly instead, so the engine is told only
                // when this setter runs.
                _facade.UpdateDefaultLanguage(value);
                RaisePropertyChanged(nameof(DefaultLanguage));
            }
        }

        public string InstallDirX64
        {
            get => SelectedVersion?.InstallDirX64;
            set
            {
                // No local copy is kept. The path goes to the engine and the whole selected
                // version is read back, so the getter shows whatever path the engine stored.
                _facade.UpdateInstallDirX64(value);
                SelectedVersion = _facade.GetSelectedVersion();
                RaisePropertyChanged(nameof(InstallDirX64));
            }
        }

        public string InstallDirX86
        {
            get => SelectedVersion?.InstallDirX86;
            set
            {
                _facade.UpdateInstallDirX86(value);
                SelectedVersion = _facade.GetSelectedVersion();
                RaisePropertyChanged(nameof(InstallDirX86));
            }
        }

        public IReadOnlyCollection<string> Drives
        {
            get => _drives;
            set
            {
                _drives = value;
                RaisePropertyChanged(nameof(Drives));
            }
        }

        public string AdditionalComponentsDrive
        {
            get => _additionalComponentsDrive;
            set
            {
                _additionalComponentsDrive = value;
                _facade.UpdateInstallationDriveAdditionalComponents(value);
                // Moving the additional components to another drive changes where space is needed,
                // so the per-drive totals are recalculated right away.
                UpdateRequiredInstallSpace();
                RaisePropertyChanged(nameof(AdditionalComponentsDrive));
            }
        }

        public List<string> HelpLanguages
        {
            get => _helpLanguages;
            set
            {
                _helpLanguages = value;
                RaisePropertyChanged(nameof(HelpLanguages));
            }
        }

        public ObservableCollection<string> SelectedHelpLanguages
        {
            get => _selectedHelpLanguages;
            set
            {
                _selectedHelpLanguages = value;
                RaisePropertyChanged(nameof(SelectedHelpLanguages));
            }
        }

        public string HelpDownloadPath
        {
            get => _helpDownloadPath;
            set
            {
                _helpDownloadPath = value;
                _facade.UpdateHelpDownloadPath(value);
                RaisePropertyChanged(nameof(HelpDownloadPath));
            }
        }

        /// <summary>
        /// Required disk space in GB per drive.
        /// </summary>
        public Dictionary<string, double> RequiredDiskSpacePerDrive
        {
            get => _requiredDiskSpacePerDrive;
            set
            {
                _requiredDiskSpacePerDrive = value;
                RaisePropertyChanged(nameof(RequiredDiskSpacePerDrive));
            }
        }

        internal void UserControlLoaded()
        {
            ShowNavigationView = true;
            try
            {
                SelectedVersion = _facade.GetSelectedVersion();
                var installedLanguages = SplitLanguages();
                // Already installed languages are preselected; when none are installed, every
                // language of the version is. For example, InstalledLanguages "de;en" selects de
                // and en, while null or "" selects all keys of Languages. The first selected
                // language becomes the default.
                SelectedLanguages = new ObservableCollection<string>(installedLanguages.Any() ? installedLanguages : Languages.Keys);
                _defaultLanguage = SelectedLanguages.FirstOrDefault();
                RaisePropertyChanged(nameof(Languages));
                RaisePropertyChanged(nameof(DefaultLanguage));
                RaisePropertyChanged(nameof(InstallDirX64));
                RaisePropertyChanged(nameof(InstallDirX86));
                Drives = _facade.GetAvailableDrives();
                if (SelectedVersion.OnlineHelpAvailable)
                {
                    HelpLanguages = _facade.GetAvailableHelpLanguages();
                    SelectedHelpLanguages = new ObservableCollection<string>(_facade.GetInstalledHelpLanguages());
                    _helpDownloadPath = _facade.GetHelpDownloadPath();
                    RaisePropertyChanged(nameof(HelpDownloadPath));
                }

                // Runs last, after SelectedVersion and the languages are set, so the sets, the
                // components and the Next button reflect the freshly loaded version.
                UpdateSelection();
            }
            catch (Exception exception)
            {
                // The full exception text, including its stack trace, goes to the log, while the
                // user sees only the message. Properties assigned before the failure keep their
                // new values.
                UpdateLog.Error(exception.ToString());
                _popUp.Error(exception.Message);
            }
        }

        /// <summary>
        /// Unlocks the components of a local offer code that the help menu validated.
        /// </summary>
        public void UnlockComponents(string localOfferCode)
        {
            _facade.AddLocalOfferCode(localOfferCode);
            UpdateSelection();
        }

        /// <summary>
        /// Selects the components of an exported configuration (JSON file).
        /// </summary>
        public void OnImportConfiguration(string path)
        {
            // The build is read from the engine's current selected version rather than from
            // SelectedVersion.
            _facade.ImportComponentsFromJson(path, _facade.GetSelectedVersion().Build);
            UpdateSelection();
        }

        internal void SetChanged(object obj)
        {
            if (!(obj is SetInfoDto set))
            {
                return;
            }

            // Three-way toggle: a set already marked for installation or uninstallation goes back
            // to unmarked. Otherwise an installed set is marked for uninstallation, and one that
            // is not installed is marked for installation. Clicking an installed set twice
            // therefore marks it for removal and then unmarks it.
            if (set.IsInstall || set.IsUnInstall)
            {
                _facade.UnselectSet(set.Name);
            }
            else if (set.Installed)
            {
                _facade.SelectSetForUninstallation(set.Name);
            }
            else
            {
                _facade.SelectSetForInstallation(set.Name);
            }

            UpdateSelection();
        }

        internal void ComponentChanged(object obj)
        {
            if (!(obj is ComponentInfoDto component))
            {
                return;
            }

            // A component that is installed and not marked for uninstallation, or one marked for
            // installation, is unselected. Anything else, including an installed component marked
            // for uninstallation, goes to SelectComponent.
            if ((component.IsInstalled && !component.IsUninstall) || component.IsInstall)
            {
                _facade.UnselectComponent(SelectedVersion.Label, component.Label);
            }
            else
            {
                _facade.SelectComponent(SelectedVersion.Label, component.Label, false);
            }

            UpdateSelection();
        }

        internal void LanguageChanged(object obj)
        {
            if (!(obj is string language))
            {
                return;
            }

            // Remove returns false when the language was not selected, so this one call both drops
            // a selected language and, failing that, adds it.
            if (!SelectedLanguages.Remove(language))
            {
                SelectedLanguages.Add(language);
            }

            var installedLanguages = SplitLanguages();
            _facade.UpdateInstallLanguageList(SelectedLanguages.ToList());
            // Languages that are installed but no longer selected are sent comma-separated for
            // uninstallation: installed "de;en" with en and fr selected gives "de".
            // UpdateLanguages receives whether any language was installed before.
            _facade.UpdateLanguagesForUninstallation(string.Join(",", installedLanguages.Except(SelectedLanguages)));
            _facade.UpdateLanguages(installedLanguages.Any());
            UpdateSelection();
        }

        internal void HelpLanguageChanged(object obj)
        {
            if (!(obj is string language))
            {
                return;
            }

            if (!SelectedHelpLanguages.Remove(language))
            {
                SelectedHelpLanguages.Add(language);
            }

            var installedHelpLanguages = _facade.GetInstalledHelpLanguages();
            // Set differences against the installed help languages decide the work. For example,
            // installed [en] with [en, de] selected installs de and uninstalls nothing.
            _facade.SetSelectedHelpLanguagesForInstallation(SelectedHelpLanguages.Except(installedHelpLanguages));
            _facade.SetSelectedHelpLanguagesForUninstallation(installedHelpLanguages.Except(SelectedHelpLanguages));
            UpdateSelection();
        }

        /// <summary>
        /// Reads the sets and components back from the engine after a change, and whether anything is to be done.
        /// </summary>
        internal void UpdateSelection()
        {
            // New collections replace the bound ones each time, so the view rebinds to the
            // engine's current state.
            Sets = new ObservableCollection<SetInfoDto>(_facade.GetAvailableSets());
            Components = new ObservableCollection<ComponentInfoDto>(_facade.GetAvailableComponents());
            UpdateRequiredInstallSpace();
            // Next is enabled only when the engine reports that execution is possible.
            EnableNextBtn = _facade.IsExecutionPossible();
        }

        private void UpdateRequiredInstallSpace()
        {
            // The engine reports bytes, and dividing by 1024 three times gives GB. For example,
            // 5,368,709,120 bytes becomes 5.0 for that drive key.
            RequiredDiskSpacePerDrive = _facade.GetRequiredSpace().RequiredDiskSpacePerDrive
                .ToDictionary(x => x.Key, x => x.Value / 1024d / 1024d / 1024d);
        }

        private List<string> SplitLanguages()
        {
            // A null InstalledLanguages string counts as empty, and empty entries are dropped, so
            // "de;;en;" yields [de, en] and "" yields an empty list.
            return (_facade.GetSelectedVersion().InstalledLanguages ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        protected override Task NavigateNext()
        {
            // The license page is taken from the dependency container and gets IsCdsPackage set to
            // false before it is assigned as the current state, which switches the page.
            var eulaViewModel = Ioc.Default.GetService<EulaViewModel>();
            eulaViewModel.IsCdsPackage = false;
            StateService.State = eulaViewModel;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is released when this page is left.
        /// </summary>
        public override void Cleanup()
        {
        }
    }
}
