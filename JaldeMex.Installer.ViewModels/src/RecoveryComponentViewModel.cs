/*
 * Shows the engine's pending actions left by an interrupted installation and lets the user retry
 * them, discard them, or quit. On load the list is copied from the facade. Retry runs the actions
 * in the background. If it fails, the user is offered another source medium when the inner cause
 * is a missing directory; otherwise this page is reloaded through the state service. Discarding
 * clears the pending actions and returns to a fresh landing page.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using CommunityToolkit.Mvvm.Input;

namespace JaldeMex.Installer.ViewModels
{
	public class RecoveryComponentViewModel : StateViewModel
	{
		private ObservableCollection<ComponentPendingAction> _pendingActions;

		private RelayCommand _viewLoaded;
		private RelayCommand _retry;
		private RelayCommand _leaveIt;
		private RelayCommand _quit;

		private bool _isBusy;
		private readonly IDispatcherWrapper _dispatcherWrapper;
		private readonly IFacade _facade;
		private readonly IPopUp _popUp;

		public ObservableCollection<ComponentPendingAction> SecoActionsList
		{
			get => _pendingActions;
			set
			{
				_pendingActions = value;
				RaisePropertyChanged(nameof(SecoActionsList));
			}
		}

		public RecoveryComponentViewModel(IFacade facade, IPopUp popUp, IDispatcherWrapper dispatcherWrapper)
		{
			_facade = facade;
			_popUp = popUp;
			_dispatcherWrapper = dispatcherWrapper;
		}

		public RelayCommand ViewLoaded
		{
			get => _viewLoaded ?? (_viewLoaded = new RelayCommand(UserControlLoaded));
			set => _viewLoaded = value;
		}

		public void UserControlLoaded()
		{
			ShowNavigationView = false;
			IsBusy = true;
			// A snapshot: later changes to the facade's pending actions do not show until the page
			// loads again.
			SecoActionsList = new ObservableCollection<ComponentPendingAction>(_facade.GetPendingActions());
			IsBusy = false;
		}

		public RelayCommand RetryInstallation
		{
			get => _retry ?? (_retry = new RelayCommand(ExecutePendingActions));
			set => _retry = value;
		}

		public RelayCommand LeaveIt
		{
			get => _leaveIt ?? (_leaveIt = new RelayCommand(LeaveAsItIs));
			set => _leaveIt = value;
		}

		public RelayCommand Quit
		{
			get => _quit ?? (_quit = new RelayCommand(QuitProgram));
			set => _quit = value;
		}

		internal void ExecutePendingActions()
		{
			// The work runs through the dispatcher wrapper's StartNew, not inside the command
			// call.
			_dispatcherWrapper.StartNew(ExecutePendingActionsInternal);
		}

		internal void ExecutePendingActionsInternal()
		{
			try
			{
				IsBusy = true;
				_facade.ExecutePendingActions();
				IsBusy = false;
			}
			catch (Exception exception)
			{
				UpdateLog.Error(exception.ToString());
				_popUp.Error(SharedStrings.InstallationWasNotSuccessful + " " + exception.Message);
				IsBusy = false;
				// An inner DirectoryNotFoundException is treated as an unreachable source medium;
				// any other failure reloads a fresh recovery page, and SwitchState also clears the
				// navigation history.
				if (exception.InnerException != null && exception.InnerException.GetType() == typeof(DirectoryNotFoundException))
				{
					SwitchToCustomizePage(exception.Message);
				}
				else
				{
					StateService.SwitchState<RecoveryComponentViewModel>();
				}
			}
		}

		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				_isBusy = value;
				RaisePropertyChanged(nameof(IsBusy));
			}
		}

		public void SwitchToCustomizePage(string message)
		{
			_dispatcherWrapper.Invoke(() =>
			{
				if (_popUp.WarningWithButtonName(message, null, RecoveryComponentStrings.RetryOtherSourceMedium, MessageBoxOption.OkCancel))
				{
					// Pending actions are cleared first, so the main view model's pending-action
					// checks no longer send the user back to this page.
					_facade.ClearPendingActions();
					StateService.SwitchState<ModifyInstalledSoftwareViewModel>();
				}
			});
		}

		internal void LeaveAsItIs()
		{
			var message = RecoveryComponentStrings.LeaveAsItIs;
			if (_popUp.Warning(message, MessageBoxOption.OkCancel) == MessageBoxResult.Ok)
			{
				// Clearing and the return to the landing page happen only after OK, and they run
				// in the background.
				_dispatcherWrapper.StartNew(() =>
				{
					UpdateLog.Info("User executed LeaveAsItIs");
					_facade.ClearPendingActions();
					StateService.SwitchState<LandingViewModel>();
				});
			}
		}

		internal void QuitProgram()
		{
			UpdateLog.Info(SharedStrings.ClosingTheApplication);
			_dispatcherWrapper.QuitProgram();
		}

		public override void Cleanup()
		{
		}

		/// <summary>
		/// Navigation is hidden on this page, and a next step throws if invoked.
		/// </summary>
		protected override Task NavigateNext() =>
			throw new InvalidOperationException();
	}
}
