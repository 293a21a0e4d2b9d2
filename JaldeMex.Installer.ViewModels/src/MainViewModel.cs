/*
 * Decides which page view model the installer shell shows, exposes it through State, and serves as
 * the state service that state view models use to navigate. SwitchToPage parses startup arguments
 * into one of four command types and dispatches them. Each command handler first sends the user to
 * the recovery page when the engine reports pending actions. It then checks product, version and
 * source, and falls back to ChangeState whenever a check fails. The State setter keeps a
 * back-history list and a list of activated view models, which GoToLastState, SwitchState and
 * ClearState read and reset. Closing the window requires confirmation in a popup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JaldeMex.Installer.CommandLineOptions;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Services;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Utilities.DigitalSignature;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using JaldeMex.Installer.Translations;

namespace JaldeMex.Installer.ViewModels
{
	public class MainViewModel : ObservableObject, IStateService
	{
		private ViewModelBase _state;
		/// <summary>
		/// Back-history for GoToLastState: each State assignment appends the outgoing view model,
		/// which is null on the first assignment, if it is not already present, and removes the
		/// incoming one so a page is never listed as its own predecessor.
		/// </summary>
		private readonly List<ViewModelBase> _stateList;
		/// <summary>
		/// Every view model assigned to State since the last ClearAllStates, duplicates included;
		/// ClearState&lt;T&gt; searches it for an instance to clean up.
		/// </summary>
		private readonly List<ViewModelBase> _activatedViewModels;
		private RelayCommand _userControlLoaded;
		private readonly IFacade _facade;
		private readonly IPopUp _popUp;
		private readonly IDispatcherWrapper _dispatcherWrapper;
		private readonly IFileSystemManager _fileSystemManager;
		bool _isBusy;
		public MainViewModel(IFacade facade, IPopUp popUp, IDispatcherWrapper dispatcherWrapper, IFileSystemManager fileSystemManager)
		{
			_facade = facade;
			_popUp = popUp;
			_dispatcherWrapper = dispatcherWrapper;
			_fileSystemManager = fileSystemManager;
			_stateList = new List<ViewModelBase>();
			_activatedViewModels = new List<ViewModelBase>();
			// The subscription is removed only in Cleanup, so until then the engine's
			// execution-started event switches the page to progress.
			SubScribeEvents();
			MainWindowClosing = false;
			// The close handler is attached only when a main window already exists; otherwise no
			// close confirmation is shown.
			if (_dispatcherWrapper.MainWindow() != null)
			{
				System.Windows.Application.Current.MainWindow.Closing += MainWindow_Closing;
			}
			MainWindowTitle = SharedStrings.SoMachineTitle;
			// Registers this instance as the shared state service through which state view models
			// switch pages.
			StateViewModel.StateService = this;
		}

		public void SwitchToPage(string[] arguments)
		{
			// An empty argument array goes straight to the recovery or landing page chosen by
			// ChangeState.
			if (arguments.Any())
			{
				try
				{
					// The parser is given the four accepted types; a null result means nothing
					// matched, which is logged with the first argument. Exceptions thrown by
					// parsing or by the chosen handler are logged and likewise end in ChangeState.
					var result = Utilities.CommandLineParser.Parser.ParseArguments(arguments, typeof(Options),
						typeof(OpenAddOnPage), typeof(OpenCustomizePage), typeof(FullInstall));

					if (result != null)
					{
						ExecuteCommand(result);
					}
					else
					{
						UpdateLog.Error("Not supported command: " + arguments[0]);
						HandleParseError();
					}
				}
				catch (Exception e)
				{
					UpdateLog.Error(e.Message + "\n" + e.StackTrace);
					HandleParseError();
				}
			}
			else
			{
				ChangeState();
			}
		}

		private void ExecuteCommand(object command)
		{
			// Dispatch is by runtime type name, so each case must match a type passed to the
			// parser; an unmatched type throws, and SwitchToPage catches it.
			switch (command.GetType().Name)
			{
				case nameof(Options):
					OpenViaDoubleClick((Options)command);
					return;
				case nameof(OpenAddOnPage):
					OpenAddOnPage((OpenAddOnPage)command);
					return;
				case nameof(OpenCustomizePage):
					OpenCustomizePage((OpenCustomizePage)command);
					return;
				case nameof(FullInstall):
					StartFullInstallation((FullInstall)command);
					return;
				default:
					throw new ArgumentException("Not supported command");
			}
		}

		internal void HandleParseError()
		{
			ChangeState();
		}

		internal void ChangeState()
		{
			// Pending actions left by an interrupted run take priority; every command handler
			// below repeats this check before doing its own work.
			if (_facade.GetPendingActions().Count > 0)
			{
				State = Ioc.Default.GetService<RecoveryComponentViewModel>();
				return;
			}

			State = Ioc.Default.GetService<LandingViewModel>();
		}

		internal void OpenAddOnPage(OpenAddOnPage obj)
		{
			if (_facade.GetPendingActions().Count > 0)
			{
				State = Ioc.Default.GetService<RecoveryComponentViewModel>();
				return;
			}
			// OpenPage has already called ChangeState on every failure, so only success needs
			// handling here.
			if (OpenPage(obj.Product, obj.Version))
			{
				State = Ioc.Default.GetService<AddOnViewModel>();
			}
		}

		internal void OpenCustomizePage(OpenCustomizePage obj)
		{
			if (_facade.GetPendingActions().Count > 0)
			{
				State = Ioc.Default.GetService<RecoveryComponentViewModel>();
				return;
			}
			if (OpenPage(obj.Product, obj.Version))
			{
				State = Ioc.Default.GetService<FeatureSelectionViewModel>();
				// Repeated component names are dropped, so a,b,a becomes a,b. An empty list shows
				// the feature selection page without starting an install.
				var uniqueComponents = obj.Components.Distinct().ToList();
				if (uniqueComponents.Count > 0)
				{
					_dispatcherWrapper.StartNew(() =>
					{
						_facade.InstallLatestComponents(_facade.GetSelectedVersion().Label, uniqueComponents,
							SortTypeDto.Name);
					});
				}

			}
		}

		internal void OpenViaDoubleClick(Options obj)
		{
			if (_facade.GetPendingActions().Count > 0)
			{
				State = Ioc.Default.GetService<RecoveryComponentViewModel>();
				return;
			}
			// Unlike the other commands, this one makes no product or version check; the path is
			// handed to the add-on page as given.
			SwitchToAddOnPage(obj.Path);
		}

		internal void SwitchToAddOnPage(string path)
		{
			var addOnViewModel = Ioc.Default.GetService<AddOnViewModel>();
			addOnViewModel.UpdateExternalComponentPath(path);
			State = addOnViewModel;
		}

		internal void StartFullInstallation(FullInstall obj)
		{
			if (_facade.GetPendingActions().Count > 0)
			{
				State = Ioc.Default.GetService<RecoveryComponentViewModel>();
				return;
			}
			// An empty source, or one equal to the online mode's name, selects online. Any other
			// value must be an existing file, else the default page is shown. Errors while setting
			// the source are only logged, and the method carries on.
			if (string.IsNullOrEmpty(obj.Source) || obj.Source == SourceMode.Online.ToString())
			{
				try
				{
					_facade.SetSelectedSource(SourceMode.Online);
				}
				catch (Exception ex)
				{
					UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
				}
			}
			else
			{
				if (_fileSystemManager.FileExists(obj.Source))
				{
					try
					{
						_facade.SetSelectedSource(obj.Source);
					}
					catch (Exception ex)
					{
						UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
					}
				}
				else
				{
					ChangeState();
					return;
				}
			}

			var products = _facade.GetAvailableProducts();
			// Needs a product with a matching Id and a version whose text equals the argument; if
			// several versions match, the last one is used.
			if (products.Where(x => x.Id.Equals(obj.Product)).ToList().Count > 0)
			{
				var versions = _facade.GetAvailableVersions(products.First(x => x.Id.Equals(obj.Product)).Id);
				if (versions.Where(x => x.Version.ToString() == obj.Version).ToList().Count > 0)
				{
					var selectedVersion = versions.Last(x => x.Version.ToString() == obj.Version);
					// No reinstall: if an installed version has the same label or the same version
					// text, the default page is shown instead.
					if (_facade.GetInstalledVersions().Count(x => x.Label.Equals(selectedVersion.Label)) > 0 ||
						_facade.GetInstalledVersions().Count(x => x.Version.Equals(obj.Version)) > 0)
					{
						ChangeState();
						return;
					}
					try
					{
						_facade.SetSelectedVersion(selectedVersion.Label);
					}
					catch (SignatureOrChecksumException)
					{
						ChangeState();
						return;
					}
					// Only when the minimum installed requirement is met is the product recorded
					// and the full install started in the background behind the feature selection
					// page; otherwise ChangeState runs.
					if (_facade.IsProductMinRequirementFullFilled(selectedVersion.MeiMinimumInstalledVersion))
					{
						_facade.InsertProductInfoIntoDb(selectedVersion.Label);
						State = Ioc.Default.GetService<FeatureSelectionViewModel>();
						_dispatcherWrapper.StartNew(() => _facade.InstallFullProduct());
						return;
					}
				}
				ChangeState();
			}
			else ChangeState();
		}

		private void SubScribeEvents()
		{
			_facade.ExecutionStartedEvent += Facade_ExecutionStartedEvent;
		}

		private void UnSubScribeEvents()
		{
			_facade.ExecutionStartedEvent -= Facade_ExecutionStartedEvent;
		}

		public void Cleanup()
		{
			UnSubScribeEvents();
		}

		internal void Facade_ExecutionStartedEvent(object sender, EventArgs e)
		{
			State = Ioc.Default.GetService<ProgressViewModel>();
		}


		public RelayCommand ControlLoaded
		{
			get => _userControlLoaded ?? (_userControlLoaded = new RelayCommand(UserControlLoaded));
			set => _userControlLoaded = value;
		}

		public bool MainWindowClosing { get; set; }

		public ViewModelBase State
		{
			get => _state;
			set
			{
				// Example: the current page is A and B is assigned; B leaves the history if it was
				// there, B joins the activated list, A is appended to the history, and B becomes
				// current.
				if (_stateList.Contains(value))
				{
					_stateList.Remove(value);
				}
				_activatedViewModels.Add(value);
				if (!_stateList.Contains(_state))
				{
					_stateList.Add(_state);
				}
				_state = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Returns true only when an installed version with exactly this Id and version text
		/// exists, can be selected without a signature or checksum failure, and has its
		/// specification files. Every false path has already called ChangeState.
		/// </summary>
		internal bool OpenPage(string productId, string version)
		{
			if (_facade.GetInstalledVersions().Count(x => x.Id == productId && x.Version == version) < 1)
			{
				ChangeState();
				return false;
			}
			var targetVersion = _facade.GetInstalledVersions().First(x => x.Id == productId && x.Version == version);
			try
			{
				_facade.SetSelectedVersion(targetVersion.Label);
			}
			catch (SignatureOrChecksumException)
			{
				ChangeState();
				return false;
			}
			if (!_facade.IsProductSpecificationFilesExists())
			{
				ChangeState();
				return false;
			}
			return true;
		}

		public void GoToLastState()
		{
			// A null entry, left by the first State assignment, or a landing entry resets
			// navigation to a fresh landing page.
			var lastState = _stateList.Last();
			if (lastState == null || lastState.GetType() == typeof(LandingViewModel))
			{
				this.SwitchState<LandingViewModel>();
				return;
			}

			// The Next button stays disabled until the background task has restored the previous
			// page.
			lastState.EnableNextBtn = false;
			System.Threading.Tasks.Task.Factory.StartNew( () =>
			{
				_stateList.Remove(lastState);
				// If the current page differs in type from the history entry, that entry becomes
				// current; otherwise the entry before it does. The backing field is set directly
				// to bypass the setter's history bookkeeping, so the change is announced by hand.
				_state = State.GetType().Name != lastState.GetType().Name ? lastState :
					_stateList.Last();
				lastState.EnableNextBtn = true;
				OnPropertyChanged(nameof(State));
			});
		}

		public void SwitchState<T>()
			where T : ViewModelBase
		{
			// After clearing, the setter appends the now-null current page, so the new page starts
			// with a history of one null entry, which GoToLastState treats as the landing page.
			ClearAllStates();
			State = (ViewModelBase)Ioc.Default.GetService<T>();
		}

		public string MainWindowTitle { get; set; }

		public void ClearAllStates()
		{
			_stateList.Clear();
			_activatedViewModels.Clear();
			_state = null;
		}

		public void ClearState<T>()
			where T : ViewModelBase
		{
			// The current page is cleared even when no view model of type T was activated. Only
			// the first instance of exactly type T gets Cleanup, but all instances of that type
			// are removed.
			_state = null;
			if (_activatedViewModels.Count(state => state.GetType() == typeof(T)) == 0) return;
			var item = _activatedViewModels.Where(state => state.GetType() == typeof(T)).Select(state => state).ToList()[0];
			item.Cleanup();
			_activatedViewModels.RemoveAll(state => state.GetType() == typeof(T));
		}

		protected virtual void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			var message = MainViewStrings.CloseWarning;

			// OK lets the window close and sets MainWindowClosing; any other answer cancels the
			// close.
			if (_popUp.Warning(message, MessageBoxOption.OkCancel) == MessageBoxResult.Ok)
			{
				UpdateLog.Info("Closing application");
				MainWindowClosing = true;
				return;
			}

			e.Cancel = true;
		}

		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				_isBusy = value;
				OnPropertyChanged(nameof(IsBusy));
			}
		}

		void UserControlLoaded()
		{
			var fileVerificationStatusDetails = Singletons.DigitalSignatureVerification.GetInformationAboutUnverifiedFiles();

			// The dialog opens only when at least one file is unverified, and it receives the
			// service and both counts.
			if (fileVerificationStatusDetails.unverfiedFiles > 0)
			{
				_popUp.OpenDialogForDigitalSigniture(fileVerificationStatusDetails.digitalSignatureService, fileVerificationStatusDetails.unverfiedFiles, fileVerificationStatusDetails.numberOfFiles);
			}
		}
	}
}
