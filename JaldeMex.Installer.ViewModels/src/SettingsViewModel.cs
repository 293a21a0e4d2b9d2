/*
 * Lets the user choose the interface language, the download folder and the parallel extraction
 * mode, and enter a local offer code. On load it lists languages from resource subfolders next to
 * the entry assembly. It reads the stored language from the registry and the other two settings
 * from the facade. Applying checks the path length and whether the facade accepts the path, writes
 * the language to the registry, switches the culture, and then calls NavigateCancel.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using JaldeMex.Installer.WindowPopUp;

namespace JaldeMex.Installer.ViewModels
{
	public class SettingsViewModel : StateViewModel
	{
		private readonly IFacade _facade;
		private readonly IPopUp _popUp;
		private ObservableCollection<CultureInfo> _languages;
		private CultureInfo _language;
		private string _selectedDownloadPath;
		private bool _parallelExtractionModeEnabled;
		private IDispatcherWrapper _dispatcherWrapper;
		private RelayCommand _viewLoaded;
		private RelayCommand _activateFieldTestVersion;

		public SettingsViewModel(IFacade facade, IPopUp popUp, IDispatcherWrapper dispatcherWrapper)
		{
			_facade = facade;
			_popUp = popUp;
			_dispatcherWrapper = dispatcherWrapper;
		}

		/// <summary>
		/// Example: a 21-character download path passes, while a 22-character one is rejected
		/// before anything is saved.
		/// </summary>
		public static int MaxBasicDownloadPathLength => 21;
		public RelayCommand ViewLoaded
		{
			get => _viewLoaded ?? (_viewLoaded = new RelayCommand(UserControlLoaded));
			set => _viewLoaded = value;
		}

		public RelayCommand ActivateFieldTestVersion
		{
			get => _activateFieldTestVersion ?? (_activateFieldTestVersion = new RelayCommand(EnterFieldTestVersionCode));
			set => _activateFieldTestVersion = value;
		}
		internal void UserControlLoaded()
		{
			GetSupportedLanguages();
			NextBtnContent = SettingsStrings.Apply;
			ShowNavigationView = true;
			GetCurrentLanguage();
			SelectedDownloadPath = _facade.GetDownloadPathSetting();
			ParallelExtractionModeEnabled  = _facade.GetParallelExtractionModeEnabledSetting();
		}

		private void EnterFieldTestVersionCode()
		{
			try
			{
				var locModel = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<LocViewModel>();
				var popUpWindow = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<PopupWindowViewModel>();
				// The offer code dialog hosts a LocViewModel; its ValidLoc is saved only when the
				// result is neither Cancel nor None. Any exception is only logged.
				popUpWindow.UpdateState(locModel);
				popUpWindow.UpdateView(MessageBoxOption.OkCancel);
				popUpWindow.DialogTitle = SharedStrings.EnterLocalOfferCode;
				var result = WindowPoPUpService.Service.OpenDialog(popUpWindow);
				if (result == MessageBoxResult.Cancel || result == MessageBoxResult.None) return;
				_facade.SaveLocalOfferCode(locModel.ValidLoc);
				_popUp.Info(SettingsStrings.LocalOfferCodeCorrect);
			}
			catch (Exception e)
			{
				UpdateLog.Error(e.Message + "\n" + e.StackTrace);
			}

		}

		internal void GetCurrentLanguage()
		{
			try
			{
				int lcid;
				// Read from the 32-bit registry view under LocalMachine; a missing key falls back
				// to LCID 9. A missing value makes GetValue return null, and the ToString call
				// throws; the catch below logs it and leaves Language unchanged.
				var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("Software\\JaldeMex\\DaldeVan");
				if (registryKey != null)
				{
					lcid = Convert.ToInt32(registryKey.GetValue("SCM_Language")
						.ToString());
				}
				else
				{
					lcid = 9;
				}
				Language = new CultureInfo(lcid);
				// If the parent culture of the stored one is in the supported list, the parent is
				// shown instead, so a specific culture maps onto a listed language folder.
				if (Languages.Count(x => x.LCID == Language.Parent.LCID) > 0)
				{
					Language = new CultureInfo(lcid).Parent;
				}
			}
			catch (Exception e)
			{
				UpdateLog.Error(e.Message + "\n" + e.StackTrace);
			}
		}

		public ObservableCollection<CultureInfo> Languages
		{
			get => _languages;
			set
			{
				_languages = value;
				RaisePropertyChanged(nameof(Languages));
			}
		}

		public CultureInfo Language
		{
			get => _language;
			set
			{
				_language = value;
				RaisePropertyChanged(nameof(Language));
			}
		}

		public string SelectedDownloadPath
		{
			get => _selectedDownloadPath;
			set
			{
				_selectedDownloadPath = value;
				RaisePropertyChanged(nameof(SelectedDownloadPath));
			}
		}

		public bool ParallelExtractionModeEnabled
		{
			get => _parallelExtractionModeEnabled;
			set
			{
				_parallelExtractionModeEnabled = value;
				RaisePropertyChanged(nameof(ParallelExtractionModeEnabled));
			}
		}

		public override void Cleanup()
		{
		}

		public void GetSupportedLanguages()
		{
			Languages = new ObservableCollection<CultureInfo>();
			// A subfolder counts as a language only when its name is a valid culture name and it
			// directly holds the named resource DLL; folders with other names throw and are
			// skipped by the empty catch.
			foreach (var folder in Directory.GetDirectories(Directory.GetParent(Assembly.GetEntryAssembly()?.Location).ToString()))
			{
				try
				{
					var info = CultureInfo.GetCultureInfo(new DirectoryInfo(folder).Name);
					if (Directory.GetFiles(folder,
						"DaldeVan.resources.dll", SearchOption.TopDirectoryOnly).Length > 0)
						Languages.Add(info);
				}
				catch
				{
				}
			}
		}

		protected override async Task NavigateNext()
		{
			await NavigateNextLogic();
		}

		internal async Task NavigateNextLogic()
		{
			// Example: a 25-character path stops here with an error, and no setting or language is
			// written.
			if (_selectedDownloadPath.Length > MaxBasicDownloadPathLength)
			{
				_popUp.Error(SettingsStrings.DownloadFolderPathLimitExceeded);
				return;
			}
			// The facade checks and stores both settings together; false means the path was
			// rejected, and the language is then not written.
			if (!_facade.SetDownloadPathAndExtractionInParallelSettings(_selectedDownloadPath, ParallelExtractionModeEnabled))
			{
				_popUp.Error(SettingsStrings.DownloadPathNotValid);
				return;
			}
			try
			{
				// A registry write failure is only logged; the culture switch below still runs.
				using (var newProfilesRegistry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
					.CreateSubKey("Software\\JaldeMex\\DaldeVan", true))
				{
					newProfilesRegistry.SetValue("SCM_Language", Language.LCID.ToString());
				}
			}
			catch (Exception e)
			{
				UpdateLog.Error(e.Message + "\n" + e.StackTrace);
			}
			await Task.Run(() =>
			{
				// CurrentUICulture is set on the thread that runs the Invoke callback, while
				// DefaultThreadCurrentCulture sets the default formatting culture for threads that
				// have none set explicitly.
				_dispatcherWrapper.Invoke(() =>
				{
					Thread.CurrentThread.CurrentUICulture = Language;
					CultureInfo.DefaultThreadCurrentCulture = Language;
				});
			});
			// Reached only when both path checks pass; a registry failure does not prevent it.
			NavigateCancel();
		}
	}
}
