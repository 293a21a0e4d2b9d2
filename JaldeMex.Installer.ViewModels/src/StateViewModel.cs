/*
 * Base for the wizard pages. Each page exposes bindable state for the shared navigation bar: its
 * visibility, which buttons are enabled, the button captions and a waiting text. It also exposes
 * three commands wired to overridable navigation hooks. The default Back and Cancel hooks
 * dereference the static StateService, so it must be assigned before either command runs.
 * Subclasses override NavigateNext to do the work of their Next step.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Services;
using JaldeMex.Installer.Translations;

namespace JaldeMex.Installer.ViewModels
{
    /// <summary>
    /// A page of the main window, with the Next, Back and Cancel buttons of its navigation bar.
    /// </summary>
    public abstract class StateViewModel : ViewModelBase
    {
        /// <summary>
        /// The navigation bar starts hidden, and Back and Cancel start enabled; Next, held in
        /// ViewModelBase, starts disabled because its field defaults to false.
        /// </summary>
        private bool _showNavigationView;
        private bool _enableBackBtn = true;
        private bool _enableCancelBtn = true;
        /// <summary>
        /// The captions are read from the shared translated strings once, when the page object is
        /// constructed.
        /// </summary>
        private string _nextBtnContent = SharedStrings.NextButtonText;
        private string _cancelBtnContent = SharedStrings.CancelButtonText;
        private string _waitLabelStatus;
        private AsyncRelayCommand _nextCommand;
        private RelayCommand _backCommand;
        private RelayCommand _cancelCommand;

        /// <summary>
        /// The main window's page switcher, which every page navigates with.
        /// </summary>
        public static IStateService StateService { get; set; }

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool ShowNavigationView
        {
            get => _showNavigationView;
            set
            {
                _showNavigationView = value;
                RaisePropertyChanged(nameof(ShowNavigationView));
            }
        }

        public bool EnableBackBtn
        {
            get => _enableBackBtn;
            set
            {
                _enableBackBtn = value;
                RaisePropertyChanged(nameof(EnableBackBtn));
            }
        }

        public bool EnableCancelBtn
        {
            get => _enableCancelBtn;
            set
            {
                _enableCancelBtn = value;
                RaisePropertyChanged(nameof(EnableCancelBtn));
            }
        }

        public string NextBtnContent
        {
            get => _nextBtnContent;
            set
            {
                _nextBtnContent = value;
                RaisePropertyChanged(nameof(NextBtnContent));
            }
        }

        public string CancelBtnContent
        {
            get => _cancelBtnContent;
            set
            {
                _cancelBtnContent = value;
                RaisePropertyChanged(nameof(CancelBtnContent));
            }
        }

        public string WaitLabelStatus
        {
            get => _waitLabelStatus;
            set
            {
                _waitLabelStatus = value;
                RaisePropertyChanged(nameof(WaitLabelStatus));
            }
        }

        /// <summary>
        /// Each command is created on first read and then cached, so the view always binds to the
        /// same instance. While the NavigateNext task is running, the AsyncRelayCommand by default
        /// reports that it cannot execute, so Next cannot start twice at once.
        /// </summary>
        public AsyncRelayCommand NextCommand => _nextCommand ?? (_nextCommand = new AsyncRelayCommand(NavigateNext));

        public RelayCommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(NavigateBack));

        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(NavigateCancel));

        /// <summary>
        /// A page that does not override this makes Next complete immediately without doing
        /// anything.
        /// </summary>
        protected virtual Task NavigateNext()
        {
            return Task.CompletedTask;
        }

        protected virtual void NavigateBack()
        {
            StateService.GoToLastState();
        }

        protected virtual void NavigateCancel()
        {
            // By default, Cancel returns to the landing page rather than closing the window.
            StateService.SwitchState<LandingViewModel>();
        }

        /// <summary>
        /// Called when the main window closes while this page is shown.
        /// </summary>
        public virtual void CloseCurrentState()
        {
        }
    }
}
