/*
 * Drives a general-purpose popup dialog. UpdateView maps a MessageBoxOption to the OK, Retry and
 * Cancel buttons: which ones show, what their captions say, and which command each runs. Those
 * commands report the user's choice by raising DialogStatus with a MessageBoxResult, so the
 * hosting window only has to listen to that one event. UpdateState places an embedded view model
 * in State; when it is a LocViewModel, OK stays disabled until that model reports IsValidLoc as
 * true. The integrity-check layout adds two buttons: one saves LogXmlMessage to an XML file the
 * user picks, the other opens an online help page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.WindowPopUp;
using MessageBoxResult = JaldeMex.Installer.Utilities.MessageBoxResult;

namespace JaldeMex.Installer.ViewModels
{
	using Environment = System.Environment;
	/// <summary>
	/// Every property setter raises PropertyChanged under its own name, even when the value is
	/// unchanged, so bound controls always refresh.
	/// </summary>
	public class PopupWindowViewModel : ObservableObject, IDialogStatus
	{
		/// <summary>
		/// Cancel and OK start at the default Visibility value, which is Visible, until UpdateView
		/// changes them.
		/// </summary>
		private Visibility _cancelBtnVisibility;

		private Visibility _okBtnVisibility;
		/// <summary>
		/// Retry and both integrity-check buttons start collapsed, so a dialog shown before
		/// UpdateView displays only OK and Cancel.
		/// </summary>
		private Visibility _retryBtnVisibility = Visibility.Collapsed;
		private string _dialogTitle;
		private string _retryBtnName;
		private string _integrytiCheckLogName;
		private string _onlineCheckIntegrityHelpName;
		private Visibility _integrytiCheckLogVisibility = Visibility.Collapsed;
		private Visibility _onlineCheckIntegrityHelpVisibility = Visibility.Collapsed;
		private ViewModelBase _state;
		/// <summary>
		/// OK starts enabled; only UpdateState and the LocViewModel handler change this flag.
		/// </summary>
		private bool _isOkBtnEnabled = true;
		private string _okBtnName = SharedStrings.OkButtonText;
		private string _cancelBtnName = SharedStrings.CancelButtonText;
		private string _logXmlMessage;
		/// <summary>
		/// Raised by button commands with the chosen result; the Cancel command of OkCheckIntegrity
		/// does not raise it.
		/// </summary>
		public event EventHandler<DialogStatus> DialogStatus;
		/// <summary>
		/// Default commands for use before any UpdateView call: OK reports Yes and Cancel reports
		/// Cancel. RetryCommand stays null until a layout that shows Retry assigns it.
		/// </summary>
		public PopupWindowViewModel()
		{
			OkCommand = new RelayCommand<Action>((p) =>
			{
				DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Yes));
			});
			CancelCommand = new RelayCommand<Action>((p) =>
			{
				DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Cancel));
			});
		}
		#region Visibilities
		public Visibility CancelBtnVisibility
		{
			get => _cancelBtnVisibility;
			set
			{
				_cancelBtnVisibility = value;
				OnPropertyChanged("CancelBtnVisibility");
			}
		}
		public Visibility RetryBtnVisibility
		{
			get => _retryBtnVisibility;
			set
			{
				_retryBtnVisibility = value;
				OnPropertyChanged("RetryBtnVisibility");
			}
		}
		public Visibility OkBtnVisibility
		{
			get => _okBtnVisibility;
			set
			{
				_okBtnVisibility = value;
				OnPropertyChanged("OkBtnVisibility");
			}
		}
		public Visibility IntegrytiCheckLogVisibility
		{
			get => _integrytiCheckLogVisibility;
			set
			{
				_integrytiCheckLogVisibility = value;
				OnPropertyChanged("IntegrytiCheckLogVisibility");
			}
		}
		public Visibility OnlineCheckIntegrityHelpVisibility
		{
			get => _onlineCheckIntegrityHelpVisibility;
			set
			{
				_onlineCheckIntegrityHelpVisibility = value;
				OnPropertyChanged("OnlineCheckIntegrityHelpVisibility");
			}
		}
		#endregion
		#region Action Name
		public string OkBtnName
		{
			get => _okBtnName;
			set
			{
				_okBtnName = value;
				OnPropertyChanged("OkBtnName");
			}
		}
		public string IntegrytiCheckLogName
		{
			get => _integrytiCheckLogName;
			set
			{
				_integrytiCheckLogName = value;
				OnPropertyChanged("IntegrytiCheckLogName");
			}
		}
		public string OnlineCheckIntegrityHelpName
		{
			get => _onlineCheckIntegrityHelpName;
			set
			{
				_onlineCheckIntegrityHelpName = value;
				OnPropertyChanged("OnlineCheckIntegrityHelpName");
			}
		}
		public string LogXmlMessage
		{
			get => _logXmlMessage;
			set
			{
				_logXmlMessage = value;
				OnPropertyChanged("LogXmlMessage");
			}
		}

		public string DialogTitle
		{
			get => _dialogTitle;
			set
			{
				_dialogTitle = value;
				OnPropertyChanged("DialogTitle");
			}
		}

		public string CancelBtnName
		{
			get => _cancelBtnName;
			set
			{
				_cancelBtnName = value;
				OnPropertyChanged("CancelBtnName");
			}
		}
		public string RetryBtnName
		{
			get => _retryBtnName;
			set
			{
				_retryBtnName = value;
				OnPropertyChanged("RetryBtnName");
			}
		}
		#endregion
		public bool IsOkBtnEnable
		{
			get => _isOkBtnEnabled;
			set
			{
				_isOkBtnEnabled = value;
				OnPropertyChanged("IsOkBtnEnable");
			}
		}
		public ViewModelBase State
		{
			get => _state;
			set
			{
				_state = value;
				OnPropertyChanged("State");
			}
		}

		#region Commands
		public ICommand OkCommand { get; set; }
		public ICommand RetryCommand { get; set; }
		public ICommand CancelCommand { get; set; }
		/// <summary>
		/// Static, so one command is shared by all instances. The most recent OkCheckIntegrity call
		/// decides which instance's LogXmlMessage gets saved.
		/// </summary>
		public static ICommand IntegrytiCheckLog { get; set; }
		public static ICommand OnlineCheckIntegrityHelpCommand { get; set; }
		#endregion

		/// <summary>
		/// Reacts only to IsValidLoc changes and mirrors them onto the OK button. If the sender is
		/// not a LocViewModel, OK is disabled.
		/// </summary>
		public void EnterLOCViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			LocViewModel locViewModel = sender as LocViewModel;
			if (e != null && e.PropertyName == "IsValidLoc")
			{
				if (locViewModel != null && locViewModel.IsValidLoc)
				{
					IsOkBtnEnable = true;
				}
				else
				{
					IsOkBtnEnable = false;
				}
			}
		}
		/// <summary>
		/// Every new state first re-enables OK. For a LocViewModel, OK is then disabled and the
		/// handler is attached, so OK turns on only after the entered value becomes valid.
		/// </summary>
		public void UpdateState(ViewModelBase viewModelBase)
		{
			State = viewModelBase;
			IsOkBtnEnable = true;
			LocViewModel lOC = State as LocViewModel;
			if (lOC != null)
			{
				IsOkBtnEnable = false;
				lOC.PropertyChanged += EnterLOCViewModel_PropertyChanged;
			}
		}
		/// <summary>
		/// Each case sets the visibility of all buttons it uses and replaces the commands behind
		/// them. An option with no case here leaves the previous layout and commands in place.
		/// </summary>
		public void UpdateView( MessageBoxOption messageBoxOption)
		{
			switch (messageBoxOption)
			{
				case MessageBoxOption.Ok:
					RetryBtnVisibility = Visibility.Collapsed;
					CancelBtnVisibility = Visibility.Collapsed;
					IntegrytiCheckLogVisibility = Visibility.Collapsed;
					OnlineCheckIntegrityHelpVisibility = Visibility.Collapsed;
					OkBtnVisibility = Visibility.Visible;
					OkBtnName = SharedStrings.OkButtonText;
					// Only OK is visible, and here it reports Ok rather than the constructor's
					// Yes. CancelCommand is left as it was but is hidden.
					OkCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Ok));
					});
					break;
				// OK and Cancel are relabelled Yes and No and report those results.
				case MessageBoxOption.YesNo:
					RetryBtnVisibility = Visibility.Collapsed;
					CancelBtnVisibility = Visibility.Visible;
					OkBtnVisibility = Visibility.Visible;
					IntegrytiCheckLogVisibility = Visibility.Collapsed;
					OnlineCheckIntegrityHelpVisibility = Visibility.Collapsed;
					OkBtnName = SharedStrings.Yes;
					CancelBtnName = SharedStrings.No;
					OkCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Yes));
					});
					CancelCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.No));
					});
					break;

				case MessageBoxOption.OkCancel:
					RetryBtnVisibility = Visibility.Collapsed;
					CancelBtnVisibility = Visibility.Visible;
					OkBtnVisibility = Visibility.Visible;
					IntegrytiCheckLogVisibility = Visibility.Collapsed;
					OnlineCheckIntegrityHelpVisibility = Visibility.Collapsed;
					OkBtnName = SharedStrings.OkButtonText;
					CancelBtnName = SharedStrings.CancelButtonText;
					OkCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Ok));
					});
					CancelCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Cancel));
					});
					break;
				// OK is hidden. Retry reports Retry and Cancel reports Cancel; OkCommand is not
				// replaced.
				case MessageBoxOption.RetryCancel:
					RetryBtnVisibility = Visibility.Visible;
					CancelBtnVisibility = Visibility.Visible;
					OkBtnVisibility = Visibility.Collapsed;
					IntegrytiCheckLogVisibility = Visibility.Collapsed;
					OnlineCheckIntegrityHelpVisibility = Visibility.Collapsed;
					RetryBtnName = SharedStrings.Retry;
					CancelBtnName = SharedStrings.CancelButtonText;
					CancelCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Cancel));
					});
					RetryCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Retry));
					});
					break;
				// The Retry button is reused as the No button, giving three buttons with this
				// mapping: OK gives Yes, Retry gives No, Cancel gives Cancel.
				case MessageBoxOption.YesNoCancel:
					RetryBtnVisibility = Visibility.Visible;
					CancelBtnVisibility = Visibility.Visible;
					OkBtnVisibility = Visibility.Visible;
					IntegrytiCheckLogVisibility = Visibility.Collapsed;
					OnlineCheckIntegrityHelpVisibility = Visibility.Collapsed;
					OkBtnName = SharedStrings.Yes;
					RetryBtnName = SharedStrings.No;
					CancelBtnName = SharedStrings.CancelButtonText;
					CancelCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Cancel));
					});
					RetryCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.No));
					});
					OkCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Yes));
					});
					break;
				// Same three-button pattern: OK gives Continue, Retry gives TryAgain, Cancel gives
				// Cancel.
				case MessageBoxOption.CancelTryContinue:
					RetryBtnVisibility = Visibility.Visible;
					CancelBtnVisibility = Visibility.Visible;
					OkBtnVisibility = Visibility.Visible;
					IntegrytiCheckLogVisibility = Visibility.Collapsed;
					OnlineCheckIntegrityHelpVisibility = Visibility.Collapsed;
					OkBtnName = SharedStrings.Continue;
					RetryBtnName = SharedStrings.TryAgain;
					CancelBtnName = SharedStrings.CancelButtonText;
					CancelCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Cancel));
					});
					RetryCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.TryAgain));
					});
					OkCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Continue));
					});
					break;
				// OK is labelled Abort and Cancel is labelled Ignore, so the results do not follow
				// the button positions: OK gives Abort, Retry gives Retry, Cancel gives Ignore.
				case MessageBoxOption.AbortRetryIgnore:
					RetryBtnVisibility = Visibility.Visible;
					CancelBtnVisibility = Visibility.Visible;
					OkBtnVisibility = Visibility.Visible;
					IntegrytiCheckLogVisibility = Visibility.Collapsed;
					OnlineCheckIntegrityHelpVisibility = Visibility.Collapsed;
					OkBtnName = SharedStrings.Abort;
					RetryBtnName = SharedStrings.Retry;
					CancelBtnName = SharedStrings.Ignore;
					CancelCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Ignore));
					});
					RetryCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Retry));
					});
					OkCommand = new RelayCommand<Action>(p =>
					{
						DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Abort));
					});
					break;
				// No captions are set here, and neither is RetryBtnVisibility. They keep the
				// constructor defaults or whatever the previous UpdateView call left.
				case MessageBoxOption.OkCheckIntegrity:
					CancelBtnVisibility = Visibility.Visible;
					OkBtnVisibility = Visibility.Visible;
					IntegrytiCheckLogVisibility = Visibility.Visible;
					OnlineCheckIntegrityHelpVisibility = Visibility.Visible;
					CancelCommand = new RelayCommand<Action>(p =>
					{
						// Cancel ends the whole process with exit code 1 instead of reporting a
						// result to the window.
						Environment.Exit(1);
					});
					OkCommand = new RelayCommand<Action>(p =>
						{
							DialogStatus?.Invoke(this, new DialogStatus(MessageBoxResult.Yes));
						});
					// Both integrity commands are written to the static properties and capture
					// this instance.
					IntegrytiCheckLog = new RelayCommand<Action>(p =>
						{
							SaveLogFileForIntegrityCheck();
						});
					OnlineCheckIntegrityHelpCommand = new RelayCommand<Action>(p =>
						{
							OpenOnlineHelp();
						});
					break;
			}
		}
		private void SaveLogFileForIntegrityCheck()
		{
			// The message is read before the modal dialog opens, so the file receives the text
			// that was set when the command ran.
			string backupLogsMessages = LogXmlMessage;
			try
			{
				// The dialog opens on the desktop with a fixed file name and a filter that lists
				// only XML files.
				var openFileDialog = new System.Windows.Forms.SaveFileDialog
				{
					Filter = "Xml File|*.xml",
					Title = HelpMenuStrings.SaveLogFilesDialogTitle,
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
					FileName = "LogFile.xml"
				};
				// Closing or cancelling the dialog returns without writing anything.
				if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}
				string fileName = openFileDialog.FileName;
				if (string.IsNullOrEmpty(fileName))
				{
					return;
				}
				try
				{
					// Writes the stored text unchanged, replacing any existing file at that path.
					System.IO.File.WriteAllText(fileName, backupLogsMessages);
				}
				catch (Exception exception)
				{
					// A write failure is logged with its stack trace and swallowed, so the dialog
					// stays open.
					UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
				}
			}
			catch (Exception ex)
			{
				// The outer catch covers failures while creating or showing the save dialog; these
				// are also logged and swallowed.
				UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
		private void OpenOnlineHelp()
		{
			// Passes a fixed help address to Process.Start.
			Process.Start("https://product-help.example/installer/index.htm?topic=integrity-check");
		}

		public void Cleanup()
		{
		}
	}
}
