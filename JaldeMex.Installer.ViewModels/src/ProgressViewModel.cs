namespace JaldeMex.Installer.ViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.DependencyInjection;
    using CommunityToolkit.Mvvm.Input;
    using JaldeMex.Installer.Engine.Facade;
    using JaldeMex.Installer.Helper;
    using JaldeMex.Installer.Logging;
    using JaldeMex.Installer.Translations;
    using JaldeMex.Installer.Utilities;
    using System;
    using Environment = System.Environment;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// The progress view model class
    /// </summary>
    public class ProgressViewModel : StateViewModel, IDisposable
    {
        private int _downloadStep;
        private int _downloadsTotal;
        private int _installStep;
        private int _installTotal;
        /// <summary>
        /// These counters back PauseBtnVisibility and ResumeBtnVisibility, and the code reads only
        /// their parity. An even resume count means paused, and an odd one means running.
        /// UserControlLoaded and Close set the resume count to 1.
        /// </summary>
        private int _pauseClickCount;
        private int _resumeClickCount;
        private double _downloadProgress;
        private double _installProgress;
        private double _downloadSpeed;
        private bool _isInstallProgressBarEnabled;
        private bool _isIsDownloadProgressBarEnable;
        private bool _progressFinished;
        private string _downloadStatus;
        private string _downloadComponentName;
        private string _installationStatus;
        private string _installSecoLabel;
        private string _pauseOrResumeStatus;

        /// <summary>
        /// The advertisement source
        /// </summary>
        private string _advertisementSource;

        /// <summary>
        /// The status duration timer
        /// </summary>
        private readonly Timer _statusDurationTimer = new Timer
        {
            Interval = 2000,
            Enabled = true
        };

        /// <summary>
        ///  A label displaying the download speed indication "%".
        /// </summary>
        private string _downloadSpeedLabel;

        /// <summary>
        /// The size of downloads for installation, this is used to calculate the remaining time.
        /// </summary>
        private double _downloadSize;

        /// <summary>
        /// The size of downloads for Help, this is used to calculate the remaining time.
        /// </summary>
        private double _helpSize;

        /// <summary>
        /// The elapsed time since the start of download, this is used to calculate the remaining time.
        /// </summary>
        internal int ElapsedTimeInSeconds;

        /// <summary>
        /// Holds up to ten recent speed samples. It stays null until UserControlLoaded creates it.
        /// </summary>
        private List<double> _listOfDownloadSpeed;
        private string _remainingDownloadTimeLabel;
        private string _remainingInstallTimeLabel;
        private string _remainingHelpTimeLabel;
        private Visibility _cancelBtnStatusVisibility;
        private bool _showOrHidePauseOrResumeStatus;
        private bool _isProcessCompleted;
        private RelayCommand _viewLoaded;
        private int _helpProgress;
        private bool _showHelpProgressBar;

        /// <summary>
        /// Indicates whether the installation has started.
        /// </summary>
        internal bool IsInstallationStarted;

        /// <summary>
        /// Holds the latest progress for the running action. Pause reads IsActionCompleted from it
        /// to decide whether to warn that the pause waits for the action to finish.
        /// </summary>
        private InstallerProgressEventArgs _currentActionProgressEventArgs;
        private RelayCommand _resumeCommand;
        private RelayCommand _pauseCommand;
        private bool _isInstallationProcessInitialized;
        private readonly IFacade _facade;
        private readonly IPopUp _popUp;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IDispatcherProcess _dispatcherProcess;
        private RelayCommand _hideAdvertisement;
        private DispatcherTimer _installerTimer;

        /// <summary>
        /// The step translation
        /// </summary>
        public string StepTranslation => ProgressStrings.Step;

        /// <summary>
        /// Gets or sets the name of the download component.
        /// </summary>
        /// <value>
        /// The name of the download component.
        /// </value>
        public string DownloadComponentName
        {
            get => _downloadComponentName;
            set
            {
                _downloadComponentName = value;
                RaisePropertyChanged("DownloadComponentName");
            }
        }

        /// <summary>
        /// Gets or sets the install seco label.
        /// </summary>
        /// <value>
        /// The install seco label.
        /// </value>
        public string InstallSecoLabel
        {
            get => _installSecoLabel;
            set
            {
                _installSecoLabel = value;
                RaisePropertyChanged("InstallSecoLabel");
            }
        }

        /// <summary>
        /// Gets or sets the installation status.
        /// </summary>
        /// <value>
        /// The installation status.
        /// </value>
        public string InstallationStatus
        {
            get => _installationStatus;
            set
            {
                _installationStatus = value;
                RaisePropertyChanged("InstallationStatus");
            }
        }

        /// <summary>
        /// Gets or sets the pause or resume status.
        /// </summary>
        /// <value>
        /// The pause or resume status.
        /// </value>
        public string PauseOrResumeStatus
        {
            // Null is read as empty so the text comparison in TimerElapsed needs no null check.
            get => _pauseOrResumeStatus ?? string.Empty;
            set
            {
                _pauseOrResumeStatus = value;
                RaisePropertyChanged("PauseOrResumeStatus");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is download progress bar enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is download progress bar enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsDownloadProgressBarEnabled
        {
            get => _isIsDownloadProgressBarEnable;
            set
            {
                _isIsDownloadProgressBarEnable = value;
                RaisePropertyChanged("IsDownloadProgressBarEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is install progress bar enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is install progress bar enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsInstallProgressBarEnabled
        {
            get => _isInstallProgressBarEnabled;
            set
            {
                _isInstallProgressBarEnabled = value;
                RaisePropertyChanged("IsInstallProgressBarEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is process completed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is process completed; otherwise, <c>false</c>.
        /// </value>
        public bool IsProcessCompleted
        {
            get => _isProcessCompleted;
            set
            {
                _isProcessCompleted = value;
                RaisePropertyChanged("IsProcessCompleted");
            }
        }

        /// <summary>
        /// Gets or sets the download status.
        /// </summary>
        /// <value>
        /// The status of the download.
        /// </value>
        public string DownloadStatus
        {
            get => _downloadStatus;
            set
            {
                _downloadStatus = value;
                RaisePropertyChanged("DownloadStatus");
            }
        }

        /// <summary>
        /// Gets or sets the pause BTN visibility.
        /// </summary>
        /// <value>
        /// The pause BTN visibility.
        /// </value>
        public int PauseBtnVisibility
        {
            get => _pauseClickCount;
            set
            {
                _pauseClickCount = value;
                RaisePropertyChanged("PauseBtnVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the resume BTN visibility.
        /// </summary>
        /// <value>
        /// The resume BTN visibility.
        /// </value>
        public int ResumeBtnVisibility
        {
            get => _resumeClickCount;
            set
            {
                _resumeClickCount = value;
                RaisePropertyChanged("ResumeBtnVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the download progress.
        /// </summary>
        /// <value>
        /// The download progress.
        /// </value>
        public double DownloadProgress
        {
            get => _downloadProgress;
            set
            {
                _downloadProgress = value;
                RaisePropertyChanged("DownloadProgress");
            }
        }

        /// <summary>
        /// Gets or sets the download speed.
        /// </summary>
        /// <value>
        /// The download speed.
        /// </value>
        public double DownloadSpeed
        {
            get => _downloadSpeed;

            // Rebuilds the label from the value using the current culture, for example 12.5 gives
            // "% (12.5 Mbit/s)". Only DownloadSpeedLabel raises a change notification here;
            // DownloadSpeed itself does not.
            set
            {
                _downloadSpeed = value;
                _downloadSpeedLabel = string.Format("% ({0} Mbit/s)", _downloadSpeed);

                RaisePropertyChanged("DownloadSpeedLabel");
            }
        }

        /// <summary>
        /// Gets or sets the  a label displaying the download speed indication "%".
        /// </summary>
        /// <value>
        /// The download speed label.
        /// </value>
        public string DownloadSpeedLabel
        {
            get => _downloadSpeedLabel;

            set
            {
                _downloadSpeedLabel = value;
                RaisePropertyChanged("DownloadSpeedLabel");
            }
        }

        /// <summary>
        /// Gets or sets the list of download speed.
        /// </summary>
        /// <value>
        /// The list of download speed.
        /// </value>
        public List<double> ListOfDownloadSpeed
        {
            get => _listOfDownloadSpeed;

            set
            {
                _listOfDownloadSpeed = value;
                RaisePropertyChanged("ListOfDownloadSpeed");
            }
        }

        /// <summary>
        /// Gets or sets the remaining download time label.
        /// </summary>
        /// <value>
        /// The remaining download time label.
        /// </value>
        public string RemainingDownloadTimeLabel
        {
            get => _remainingDownloadTimeLabel;

            set
            {
                _remainingDownloadTimeLabel = value;
                RaisePropertyChanged("RemainingDownloadTimeLabel");
            }
        }

        /// <summary>
        /// Gets or sets the remaining install time label.
        /// </summary>
        /// <value>
        /// The remaining install time label.
        /// </value>
        public string RemainingInstallTimeLabel
        {
            get => _remainingInstallTimeLabel;

            set
            {
                _remainingInstallTimeLabel = value;
                RaisePropertyChanged("RemainingInstallTimeLabel");
            }
        }

        /// <summary>
        /// Gets or sets the remaining help time label.
        /// </summary>
        /// <value>
        /// The remaining Help time label.
        /// </value>
        public string RemainingHelpTimeLabel
        {
            get => _remainingHelpTimeLabel;

            set
            {
                _remainingHelpTimeLabel = value;
                RaisePropertyChanged("RemainingHelpTimeLabel");
            }
        }

        /// <summary>
        /// Updates the download remaining time.
        /// </summary>
        /// <param name="downloadSpeed">The download speed.</param>
        public void UpdateDownloadRemainingTime(double downloadSpeed)
        {
            try
            {
                if (downloadSpeed <= 0)
                {
                    return;
                }

                var averageDownloadSpeed = this.CalculateAverageDownloadSpeed(downloadSpeed);
                var time = (_downloadSize * (100.0 - DownloadProgress) / 100.0) * 8 / averageDownloadSpeed;
                var timetoDisplay = Math.Round((time / 60) + 1, 0).ToString() + "min";

                RemainingDownloadTimeLabel = string.Format(SharedStrings.TimeRemaining + ": {0}", timetoDisplay);

                if (Math.Abs(time) < 0.5)
                {
                    RemainingDownloadTimeLabel = string.Empty;
                }
            }
            catch
            {
                // errors while estimating the remaining time are ignored
            }
        }

        /// <summary>
        /// Updates the install remaining time.
        /// </summary>
        internal void UpdateInstallRemainingTime()
        {
            try
            {
                if (!IsInstallationStarted)
                {
                    return;
                }

                if ((ResumeBtnVisibility % 2) == 0)
                {
                    return;
                }

                if (Math.Abs(InstallProgress - 100) <= 0.001)
                {
                    RemainingInstallTimeLabel = string.Format(SharedStrings.TimeRemaining + ": {0}", "0min");
                    return;
                }

                // Extrapolates the rate achieved so far. Example: size 1000, InstallProgress 25
                // and 60 s elapsed give 750 / (250 / 60) = 180 s, so the label shows round(3 + 1)
                // = "4min". When nothing is done yet or no time has passed, the previous label is
                // kept and no division by zero occurs.
                var remainingDownloadSize = (_downloadSize * (100.0 - InstallProgress) / 100.0);
                var downloadedDownloadSize = _downloadSize - remainingDownloadSize;
                if ((downloadedDownloadSize <= 0) || (ElapsedTimeInSeconds <= 0))
                {
                    return;
                }

                var time = (remainingDownloadSize / (downloadedDownloadSize / ElapsedTimeInSeconds)) / 60;
                var timetoDisplay = Math.Round(time + 1, 0).ToString() + "min";
                RemainingInstallTimeLabel = string.Format(SharedStrings.TimeRemaining + ": {0}", timetoDisplay);
            }
            catch
            {
                // errors while estimating the remaining time are ignored
            }
        }

        /// <summary>
        /// Calculates the size for download.
        /// </summary>
        internal void CalculateSizeForDownload()
        {
            // The remaining-time formulas read this value, so it must be set before the first
            // progress event that uses it.
            this._downloadSize = this._facade.GetSizeOfComponentsToProgress();
        }

        /// <summary>
        /// Starts the installer timer.
        /// </summary>
        private void StartInstallerTimer()
        {
            // Stops any earlier timer so repeated loads do not leave two timers ticking. The new
            // DispatcherTimer ticks on the dispatcher of the thread that creates it.
            _installerTimer?.Stop();
            _installerTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            _installerTimer.Tick += UpdateRemainingTime;
            _installerTimer.Start();
        }

        /// <summary>
        /// Updates the remaining time.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void UpdateRemainingTime(object sender, EventArgs e)
        {
            // Elapsed time advances by 10 on every tick, so this step must stay equal to the
            // Interval set in StartInstallerTimer. Ticks keep counting while paused.
            this.ElapsedTimeInSeconds = this.ElapsedTimeInSeconds + 10;

            this.UpdateInstallRemainingTime();
            this.UpdateHelpRemainingTime();
            CreateTaskbarProgress();
        }

        /// <summary>
        /// Updates the help remaining time.
        /// </summary>
        internal void UpdateHelpRemainingTime()
        {
            // _helpSize is treated as bytes and converted to MiB, but the size cancels out:
            // helpSize / helpProgress equals 100 / HelpProgress. Example: HelpProgress 25 after 60
            // s gives 4 × 60 − 60 = 180 s, shown as "3min 0s". With zero progress the previous
            // label is kept.
            try
            {
                float helpSize = (float)this._helpSize / 1024 / 1024;
                float helpProgress = (helpSize * this.HelpProgress) / 100;
                if (helpProgress > 0)
                {
                    float time = ((helpSize / helpProgress) * this.ElapsedTimeInSeconds) - this.ElapsedTimeInSeconds;
                    string minutes = Math.Floor(time / 60).ToString() + "min " + Math.Round(time % 60, 0).ToString() + "s";
                    this.RemainingHelpTimeLabel = string.Format(SharedStrings.TimeRemaining + ": {0}", minutes);
                }
            }
            catch
            {
                // errors while estimating the remaining time are ignored
            }
        }

        /// <summary>
        /// Calculates the average download speed.
        /// </summary>
        /// <param name="downloadSpeed">The download speed.</param>
        /// <returns>The average download speed.</returns>
        internal double CalculateAverageDownloadSpeed(double downloadSpeed)
        {
            // Keeps a sliding window of the last ten samples, dropping the oldest. For example,
            // samples 10, 20 and 30 average to 20. The result is rounded to two decimals. Before
            // UserControlLoaded the list is null and this throws; UpdateDownloadRemainingTime
            // catches that.
            if (_listOfDownloadSpeed.Count < 10)
            {
                _listOfDownloadSpeed.Add(downloadSpeed);
            }
            else
            {
                _listOfDownloadSpeed.RemoveAt(0);
                _listOfDownloadSpeed.Add(downloadSpeed);
            }

            return Math.Round(_listOfDownloadSpeed.Average(), 2);
        }

        /// <summary>
        /// Gets or sets the downloads total.
        /// </summary>
        /// <value>
        /// The downloads total.
        /// </value>
        public int DownloadsTotal
        {
            get => _downloadsTotal;
            set
            {
                _downloadsTotal = value;
                RaisePropertyChanged("DownloadsTotal");
            }
        }

        /// <summary>
        /// Gets or sets the install progress.
        /// </summary>
        /// <value>
        /// The install progress.
        /// </value>
        public double InstallProgress
        {
            get => _installProgress;
            set
            {
                _installProgress = value;
                RaisePropertyChanged("InstallProgress");
            }
        }

        /// <summary>
        /// Gets or sets the install total.
        /// </summary>
        /// <value>
        /// The install total.
        /// </value>
        public int InstallTotal
        {
            get => _installTotal;
            set
            {
                _installTotal = value;
                RaisePropertyChanged("InstallTotal");
            }
        }

        /// <summary>
        /// Gets or sets the download step.
        /// </summary>
        /// <value>
        /// The download step.
        /// </value>
        public int DownloadStep
        {
            get => _downloadStep;
            set
            {
                _downloadStep = value;
                RaisePropertyChanged("DownloadStep");
            }
        }

        /// <summary>
        /// Gets or sets the install step.
        /// </summary>
        /// <value>
        /// The install step.
        /// </value>
        public int InstallStep
        {
            get => _installStep;
            set
            {
                _installStep = value;
                RaisePropertyChanged("InstallStep");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [progress finished].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [progress finished]; otherwise, <c>false</c>.
        /// </value>
        public bool ProgressFinished
        {
            get => _progressFinished;
            set
            {
                _progressFinished = value;
                RaisePropertyChanged("ProgressFinished");
            }
        }

        /// <summary>
        /// Gets or sets the cancel BTN status visibility.
        /// </summary>
        /// <value>
        /// The cancel BTN status visibility.
        /// </value>
        public Visibility CancelBtnStatusVisibility
        {
            get => _cancelBtnStatusVisibility;
            set
            {
                _cancelBtnStatusVisibility = value;
                RaisePropertyChanged("CancelBtnStatusVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the show or hide pause or resume status.
        /// </summary>
        /// <value>
        /// The show or hide pause or resume status.
        /// </value>
        public bool ShowOrHidePauseOrResumeStatus
        {
            get => _showOrHidePauseOrResumeStatus;
            set
            {
                _showOrHidePauseOrResumeStatus = value;
                RaisePropertyChanged("ShowOrHidePauseOrResumeStatus");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressViewModel"/> class.
        /// </summary>
        /// <param name="facade">The facade.</param>
        /// <param name="popUp">The popup.</param>
        /// <param name="fileSystemManager">The file system manager.</param>
        /// <param name="dispatcherWrapper">The dispatcher wrapper.</param>
        /// <param name="dispatcherProcess">The dispatcher process.</param>
        public ProgressViewModel(IFacade facade, IPopUp popUp, IFileSystemManager fileSystemManager, IDispatcherWrapper dispatcherWrapper, IDispatcherProcess dispatcherProcess)
        {
            // The status timer is enabled at construction and raises Elapsed every 2 seconds on a
            // thread-pool thread. TimerElapsed does nothing until the status text equals
            // ProcessResuming.
            _statusDurationTimer.Elapsed += TimerElapsed;
            _facade = facade;
            _popUp = popUp;
            _fileSystemManager = fileSystemManager;
            _dispatcherWrapper = dispatcherWrapper;
            _dispatcherProcess = dispatcherProcess;
            // Events are wired in the constructor, so facade events reach this instance even
            // before the view loads.
            SubscribeComponentsServiceEvents();
        }

        /// <summary>
        /// Gets or sets the view loaded RelayCommand.
        /// </summary>
        public RelayCommand ViewLoaded
        {
            // Created lazily on first read; the setter lets the command be replaced.
            get => _viewLoaded ?? (_viewLoaded = new RelayCommand(UserControlLoaded));

            set => _viewLoaded = value;
        }

        /// <summary>
        /// Resets the page each time the view loads. ResumeBtnVisibility = 1 marks the process as
        /// running for the parity checks. Download events that arrive before the speed list is
        /// created fail inside UpdateDownloadRemainingTime and are swallowed there.
        /// </summary>
        public void UserControlLoaded()
        {
            DownloadStatus = ProgressStrings.InitializingDownloadProcess;
            DownloadComponentName = ProgressStrings.InitializingDownloadComponent;
            ShowNavigationView = true;
            EnableBackBtn = false;
            EnableNextBtn = false;
            EnableCancelBtn = true;
            NextBtnContent = SharedStrings.NextButtonText;
            CancelBtnStatusVisibility = Visibility.Collapsed;
            ResumeBtnVisibility = 1;
            DownloadStep = 1;
            // Besides returning a path, this call may set HideAd.
            AdvertisementSource = GetAdvertisementPathForSelectedVersion();
            this.CalculateSizeForDownload();
            this._helpSize = this._facade.GetHelpFilesSizeForDownload();
            this.StartInstallerTimer();
            this.ListOfDownloadSpeed = new List<double>();
        }

        /// <summary>
        /// Subscribes the components service events.
        /// </summary>
        private void SubscribeComponentsServiceEvents()
        {
            SubscribeComponentServiceEvents();
        }

        /// <summary>
        /// Subscribes the component service events.
        /// </summary>
        public void SubscribeComponentServiceEvents()
        {
            _facade.InstallerProgressEvent += Facade_InstallerProgressEvent;
            _facade.DownloadManagerProgressEvent += Facade_DownloadProgressEvent;
            _facade.DownloadActionStartEvent += Facade_DownloadActionStartEvent;
            _facade.InstallActionStartEvent += Facade_InstallActionStartEvent;
            _facade.HelpProgressEvent += Facade_HelpProgressEvent;
            _facade.MsiInstallerProgressEvent += Facade_MsiInstallerProgressEvent;
            _facade.RebootRequiredComponentEvent += Facade_RebootRequiredComponentEvent;
            _facade.ExecutionCompletedEvent += Facade_ExecutionCompletedEvent;
            _facade.WrongChecksumOrSignatureEvent += Facade_WrongChecksumOrSignatureEvent;
        }

        /// <summary>
        /// Gets or sets the help progress.
        /// </summary>
        public int HelpProgress
        {
            get => _helpProgress;
            set
            {
                _helpProgress = value;
                RaisePropertyChanged("HelpProgress");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show help progress bar].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show help progress bar]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowHelpProgressBar
        {
            get => _showHelpProgressBar;
            set
            {
                _showHelpProgressBar = value;
                RaisePropertyChanged("ShowHelpProgressBar");
            }
        }

        /// <summary>
        /// Handles the HelpProgressEvent event of the Facade control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="JaldeMex.Installer.Engine.Facade.ProgressEventArgs"/> instance containing the event data.</param>
        public void Facade_HelpProgressEvent(object sender, ProgressEventArgs e)
        {
            ShowHelpProgressBar = true;
            HelpProgress = e.Progress;
        }

        /// <summary>
        /// Handles the wrong checksum or signature event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="WrongChecksumOrSignatureEventArgs" /> instance containing the event data.</param>
        internal void Facade_WrongChecksumOrSignatureEvent(object sender, WrongChecksumOrSignatureEventArgs e)
        {
            // The component name and the translated text are joined with no separator added here.
            var message = e.ComponentName + SharedStrings.ComponentDoesNotContainValidSignatureAskUserToContinue;
            // The answer goes back to the raiser through the event args, so it is available only
            // after this handler returns. Any result other than Yes leaves the signature not
            // ignored.
            e.IsSignatureIgnoredByUser = _popUp.Warning(message, MessageBoxOption.YesNo) == Utilities.MessageBoxResult.Yes;
        }

        /// <summary>
        /// Handles the RebootRequiredComponentEvent event of the Facade control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        internal void Facade_RebootRequiredComponentEvent(object sender, EventArgs e)
        {
            var message = MainViewStrings.RestartRequest;
            // The prompt runs through the dispatcher wrapper rather than directly on the raising
            // thread.
            _dispatcherWrapper.Invoke(() =>
            {
                InternalFacade_RebootRequiredComponentEvent(message);
            });
        }

        /// <summary>
        /// Internals the facade rebootrequiredcomponent event.
        /// </summary>
        /// <param name="message">The message.</param>
        private void InternalFacade_RebootRequiredComponentEvent(string message)
        {
            // Yes starts the restart process. No cancels the installer only while actions remain
            // (InstallStep differs from InstallTotal), so declining on the last step lets it
            // finish.
            if (_popUp.WarningWithButtonName(message, SharedStrings.Yes, MainViewStrings.NoRestartLater, MessageBoxOption.YesNo) == true)
            {
                _dispatcherProcess.StartRestartProcess();
            }
            else
            {
                if (InstallStep != InstallTotal)
                {
                    UpdateLog.Info("user did not allow restart");
                    _facade.CancelInstallerAction();
                }
            }
        }

        /// <summary>
        /// Handles the MsiInstallerProgressEvent event of the Facade control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="JaldeMex.Installer.Utilities.MsiProgressEventArgs"/> instance containing the event data.</param>
        internal void Facade_MsiInstallerProgressEvent(object sender, MsiProgressEventArgs e)
        {
            // The user's choice is handed back to the raiser through e.Result.
            var result = _popUp.Custom(e.Message, GetMsiProgressEventTitle(e.ProgressEventType), e.Option);
            e.Result = result;
        }

        /// <summary>
        /// Gets the MSI progress event title.
        /// </summary>
        /// <param name="e">The MSI progress event type.</param>
        /// <returns>The Msi process event title.</returns>
        internal string GetMsiProgressEventTitle(MsiProgressEventType e)
        {
            switch (e)
            {
                case MsiProgressEventType.Information:
                    return MainViewStrings.InstallerMessage;
                case MsiProgressEventType.Warning:
                    return MainViewStrings.InstallerWarning;
                case MsiProgressEventType.Error:
                    return MainViewStrings.InstallerError;
                default:
                    // Unknown types throw, and the exception propagates out of
                    // Facade_MsiInstallerProgressEvent to the raiser.
                    throw new ArgumentOutOfRangeException("e", e, null);
            }
        }

        /// <summary>
        /// Unsubscribes the component service events.
        /// </summary>
        private void UnSubscribeComponentServiceEvents()
        {
            _facade.InstallerProgressEvent -= this.Facade_InstallerProgressEvent;
            _facade.DownloadManagerProgressEvent -= this.Facade_DownloadProgressEvent;
            _facade.DownloadActionStartEvent -= this.Facade_DownloadActionStartEvent;
            _facade.InstallActionStartEvent -= this.Facade_InstallActionStartEvent;
            _facade.HelpProgressEvent -= this.Facade_HelpProgressEvent;
            _facade.ExecutionCompletedEvent -= this.Facade_ExecutionCompletedEvent;
            _facade.RebootRequiredComponentEvent -= this.Facade_RebootRequiredComponentEvent;
            _facade.WrongChecksumOrSignatureEvent -= Facade_WrongChecksumOrSignatureEvent;
        }

        #region Download Actions

        /// <summary>
        /// Process Download Installer Action section .
        /// </summary>
        public void Facade_DownloadActionStartEvent(object sender, ActionInformationEventArgs e)
        {
            IsDownloadProgressBarEnabled = true;
            DownloadsTotal = e.ActionsCount;
            // CurrentActionIndex is used as a 1-based step, because UpdateDownloadProgressBarValue
            // subtracts one from it.
            DownloadStep = e.CurrentActionIndex;
        }

        /// <summary>
        /// Facades the execution completed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        internal void Facade_ExecutionCompletedEvent(object sender, ActionCompletedEventArgs e)
        {
            // Cancel is disabled on both paths. A failed run goes straight to the recovery or
            // landing page without the success popup.
            EnableCancelBtn = false;
            if (!e.IsActionSuccessfully)
            {
                SwitchToPage();
                return;
            }

            // On success the bar is forced to 100%, and the taskbar is reset only after the user
            // closes the info popup.
            this.InstallProgress = 100;
            this.ProgressFinished = true;
            EnableNextBtn = true;
            this.RemainingInstallTimeLabel = string.Format(SharedStrings.TimeRemaining + ": {0}", "0min");
            _popUp.Info(HelpMenuStrings.ProcessCompletedSuccessfully, MessageBoxOption.Ok);
            ResetTaskBar();
        }

        /// <summary>
        /// Resets the progress bar status.
        /// </summary>
        public void ResetProgressBarStatus()
        {
            IsDownloadProgressBarEnabled = false;
            IsInstallationProcessInitialized = true;
            IsInstallProgressBarEnabled = false;
            DownloadStatus = ProgressStrings.InitializingDownloadProcess;
            InstallationStatus = ProgressStrings.InitializingInstallationProcess;
            ResetProgressBarValues();
        }

        /// <summary>
        /// Resets the progress bar values.
        /// </summary>
        public void ResetProgressBarValues()
        {
            DownloadProgress = 0;
            InstallProgress = 0;
            InstallStep = 0;
            DownloadStep = 0;
            DownloadsTotal = 0;
            InstallTotal = 0;
        }

        /// <summary>
        /// Facades the download progress event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public void Facade_DownloadProgressEvent(object sender, DownloadProgressEventArgs e)
        {
            // The label uses the speed rounded to one decimal, while the unrounded value feeds the
            // average.
            DownloadSpeed = Math.Round(e.DownloadSpeed, 1);
            DownloadComponentName = e.ComponentName;
            DownloadStatus = GetDownloadStatus(e.Status);
            UpdateDownloadProgressBarValue(e.Progress);
            //// Update the remaining download time
            UpdateDownloadRemainingTime(e.DownloadSpeed);
        }

        /// <summary>
        /// Gets the download status.
        /// </summary>
        /// <param name="eStatus">The download status of the event.</param>
        /// <returns>The download status.</returns>
        public string GetDownloadStatus(DownloadStatus eStatus)
        {
            switch (eStatus)
            {
                case Utilities.DownloadStatus.Downloaded:
                    // Reaching Downloaded also zeroes the speed, so the label reads "% (0
                    // Mbit/s)". Unknown statuses throw.
                    DownloadSpeed = 0;
                    return ProgressStrings.Downloaded;
                case Utilities.DownloadStatus.Downloading:
                    return ProgressStrings.Downloading;
                case Utilities.DownloadStatus.Paused:
                    return ProgressStrings.DownloadPaused;
                default:
                    throw new ArgumentOutOfRangeException("eStatus", eStatus, null);
            }
        }

        #endregion Download Actions

        #region Individual Install Action

        /// <summary>
        /// Process Installer Proress section.
        /// </summary>
        public void Facade_InstallActionStartEvent(object sender, ActionInformationEventArgs e)
        {
            // The first install action restarts the elapsed clock, so the install estimate
            // measures only this run.
            if (e.CurrentActionIndex == 1)
            {
                this.ElapsedTimeInSeconds = 0;
            }

            // This placeholder has zero progress and counts as incomplete unless the status is
            // Canceled or Completed. Until a real progress event arrives, Pause therefore warns
            // that it will wait.
            this._currentActionProgressEventArgs = new InstallerProgressEventArgs(0, e.CurrentAction, e.CurrentStatus == InstallerStatusDto.Canceled || e.CurrentStatus == InstallerStatusDto.Completed);
            IsInstallationProcessInitialized = true;
            IsInstallProgressBarEnabled = true;
            UpdateInstallerProgressBarView(e);
            UpdateInstallationStatus(e);
        }

        /// <summary>
        /// Updates the installation status based on action status.
        /// </summary>
        /// <param name="e">the eventArgs.</param>
        internal void UpdateInstallationStatus(ActionInformationEventArgs e)
        {
            switch (e.CurrentAction)
            {
                case InstallerAction.Extract:
                    this.Extraction(e.CurrentStatus);
                    break;
                case InstallerAction.Install:
                    this.Installation(e.CurrentStatus);
                    break;
                case InstallerAction.Uninstall:
                    this.UnInstallation(e.CurrentStatus);
                    break;
                // Download actions change no installation text. Unknown actions throw.
                case InstallerAction.Download:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (e.CurrentStatus == InstallerStatusDto.Paused || e.CurrentStatus == InstallerStatusDto.Canceled)
            {
                // Only the text is set here; the banner's visibility is left as it was. Action and
                // status are joined by their enum names.
                PauseOrResumeStatus = e.CurrentAction + ProgressStrings.ProcessIs + e.CurrentStatus;
            }
            else
            {
                ShowOrHidePauseOrResumeStatus = false;
            }
        }

        /// <summary>
        /// Extractions the based in current status.
        /// </summary>
        /// <param name="eCurrentStatus">The e current status.</param>
        public void Extraction(InstallerStatusDto eCurrentStatus)
        {
            // Statuses other than the three handled, such as Completed, leave InstallationStatus
            // unchanged. The same applies to Installation and UnInstallation.
            switch (eCurrentStatus)
            {
                case InstallerStatusDto.Paused:
                    InstallationStatus = ProgressStrings.ExtractionPaused;
                    break;
                case InstallerStatusDto.Canceled:
                    InstallationStatus = ProgressStrings.ExtractionCancelled;
                    break;
                case InstallerStatusDto.Running:
                    InstallationStatus = ProgressStrings.Extracting;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Installations the based in current status.
        /// </summary>
        /// <param name="eCurrentStatus">The e current status.</param>
        public void Installation(InstallerStatusDto eCurrentStatus)
        {
            switch (eCurrentStatus)
            {
                case InstallerStatusDto.Paused:
                    InstallationStatus = ProgressStrings.InstalallationPaused;
                    break;
                case InstallerStatusDto.Canceled:
                    InstallationStatus = ProgressStrings.InstallationCancelled;
                    break;
                case InstallerStatusDto.Running:
                    InstallationStatus = ProgressStrings.Installing;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// UnInstallations the based in current status.
        /// </summary>
        /// <param name="eCurrentStatus">The e current status.</param>
        public void UnInstallation(InstallerStatusDto eCurrentStatus)
        {
            switch (eCurrentStatus)
            {
                case InstallerStatusDto.Paused:
                    InstallationStatus = ProgressStrings.UninstallationPaused;
                    break;
                case InstallerStatusDto.Canceled:
                    InstallationStatus = ProgressStrings.UninstallationCancelled;
                    break;
                case InstallerStatusDto.Running:
                    InstallationStatus = ProgressStrings.Uninstalling;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the installer progress bar view.
        /// </summary>
        /// <param name="e">the eventArgs.</param>
        public void UpdateInstallerProgressBarView(ActionInformationEventArgs e)
        {
            InstallTotal = e.ActionsCount;
            InstallStep = e.CurrentActionIndex;
            InstallSecoLabel = e.ComponentName;
        }

        /// <summary>
        /// Facades the install progress event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="InstallerProgressEventArgs"/> instance containing the event data.</param>
        public void Facade_InstallerProgressEvent(object sender, InstallerProgressEventArgs e)
        {
            if (!IsInstallationStarted)
            {
                IsInstallationStarted = true;
            }

            _currentActionProgressEventArgs = e;
            IsInstallProgressBarEnabled = true;

            // Each component's share of the bar is split into slots: two for Extract and Install
            // (extract first, then install) and one for Uninstall. Example: InstallTotal 4,
            // InstallStep 2 and Install at 50% give slots of 100 / 8 = 12.5 and currentStep 1 + 2
            // = 3, so the bar shows 12.5 × 3 + 6.25 = 43.75, rounded to 43.8. Other actions return
            // after storing the args and enabling the bar.
            switch (e.CurrentAction)
            {
                case InstallerAction.Extract:
                    InstallationStatus = !e.IsActionCompleted ? ProgressStrings.Extracting : ProgressStrings.ExtractionCompleted;
                    UpdateInstallProgressBarValue(e, 2, (InstallStep - 1) + (InstallStep - 1));
                    break;
                case InstallerAction.Install:
                    InstallationStatus = !e.IsActionCompleted ? ProgressStrings.Installing : ProgressStrings.InstallCompleted;
                    UpdateInstallProgressBarValue(e, 2, ((InstallStep - 1) + InstallStep));
                    break;
                case InstallerAction.Uninstall:
                    InstallationStatus = !e.IsActionCompleted ? ProgressStrings.Uninstalling : ProgressStrings.UninstallCompleted;
                    UpdateInstallProgressBarValue(e, 1, (InstallStep - 1));
                    break;
                default:
                    return;
            }
        }
        #endregion Individual Install Action

        /// <summary>
        /// Navigations the next.
        /// </summary>
        protected override async Task NavigateNext()
        {
            // The empty Task.Run only makes the method awaitable. The steps below run after it
            // completes.
            await Task.Run(() => { });
            ResetProgressBarStatus();
            ResetTaskBar();
            // Timers are stopped before the state switch, so the finished page never sees a tick
            // from this view model.
            Cleanup();
            StateService.State = Ioc.Default.GetService<InstallationFinishedViewModel>();
        }

        /// <summary>
        /// Navigations the cancel.
        /// </summary>
        protected override void NavigateCancel()
        {
            Close();
        }

        #region Pause and Resume Time

        /// <summary>
        /// Timers elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        internal void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Hides the resuming banner on the first tick after Resume and stops the timer. Any
            // other text leaves the timer running.
            if (PauseOrResumeStatus == ProgressStrings.ProcessResuming)
            {
                ShowOrHidePauseOrResumeStatus = false;
                if (_statusDurationTimer.Enabled)
                {
                    _statusDurationTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Pause  current download Process.
        /// </summary>
        internal void Pause()
        {
            // If the current action is still running, the user is told the pause takes effect once
            // it completes.
            if (_currentActionProgressEventArgs != null && _currentActionProgressEventArgs.IsActionCompleted == false)
            {
                UpdateStatus(InstallationStatus + " " + ProgressStrings.PauseAfterCompletionProcess);
            }

            _facade.StopDownloadChannel();
            PauseBtnVisibility++;

            // Only an odd (running) resume count is bumped, so pausing twice does not flip the
            // state back to running.
            if ((ResumeBtnVisibility % 2) != 0)
            {
                ResumeBtnVisibility++;
            }

            _facade.PauseCurrentAction();
        }

        /// <summary>
        /// Updates the status.
        /// </summary>
        /// <param name="message">The message.</param>
        public void UpdateStatus(string message)
        {
            ShowOrHidePauseOrResumeStatus = true;
            PauseOrResumeStatus = message;
        }

        /// <summary>
        /// Gets the pause RelayCommand.
        /// </summary>
        public RelayCommand PauseCommand
        {
            get => (_pauseCommand ?? (_pauseCommand = new RelayCommand(Pause)));

            set => _pauseCommand = value;
        }

        /// <summary>
        /// Gets the resume RelayCommand.
        /// </summary>
        public RelayCommand ResumeCommand
        {
            get => (_resumeCommand ?? (_resumeCommand = new RelayCommand(Resume)));

            set => _resumeCommand = value;
        }

        /// <summary>
        /// Resumes this instance.
        /// </summary>
        internal void Resume()
        {
            // Restores "Downloading" only while downloads remain and the last status was not
            // Downloaded.
            if ((DownloadStep != DownloadsTotal) && (DownloadStatus != ProgressStrings.Downloaded))
            {
                DownloadStatus = ProgressStrings.Downloading;
            }

            // The status timer hides this text on its next tick.
            UpdateStatus(ProgressStrings.ProcessResuming);
            ChangeTimerAction(true);
            ResumeBtnVisibility++;

            // The pause count is made even again, mirroring the resume check in Pause.
            if ((PauseBtnVisibility % 2) != 0)
            {
                PauseBtnVisibility++;
            }

            _facade.ResumeDownloadChannel();
            _facade.ResumeCurrentAction();
        }

        /// <summary>
        /// Updates the download progress bar value.
        /// </summary>
        /// <param name="progressPercentage">The progress percentage.</param>
        public void UpdateDownloadProgressBarValue(int progressPercentage)
        {
            // Each download gets an equal share of the bar. Example: 4 downloads with step 3 at
            // 50% give 25 × 2 + 12.5 = 62.5. A zero total gives a share of 0, so the bar stays at
            // 0.
            double actionTotalPercentage = 0;
            if (DownloadsTotal != 0)
            {
                actionTotalPercentage = (float)100 / DownloadsTotal;
            }

            double actionStepPercentage = (progressPercentage * actionTotalPercentage) / 100;

            DownloadProgress = Math.Round((actionTotalPercentage * (DownloadStep - 1)) + actionStepPercentage, 1);

            // Within 0.5 of 100 the component name is cleared and the label drops the speed.
            if (Math.Abs(DownloadProgress - 100) < 0.5)
            {
                DownloadComponentName = "";
                DownloadSpeedLabel = "%";
            }
        }

        /// <summary>
        /// Updates the install progress bar value.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="installerActionSteps">The no of action steps for extraction-1, install-2 and uninstall-1 in individual installation.</param>
        /// <param name="currentStep">The steps in current action.</param>
        public void UpdateInstallProgressBarValue(InstallerProgressEventArgs args, int installerActionSteps, int currentStep)
        {
            var actionTotalPercentage = (float)100 / ((float)InstallTotal * installerActionSteps);
            var actionStepPercentage = (args.ProgressValue * actionTotalPercentage) / 100;

            InstallProgress = Math.Round((actionTotalPercentage * currentStep) + actionStepPercentage, 1);

            if (args.IsActionCompleted)
            {
                ShowOrHidePauseOrResumeStatus = false;
            }
        }

        /// <summary>
        /// Waits the until current background worker complete and cancel pending dowload.
        /// </summary>
        private void WaitUntilCurrentBackgroundWorkerComplete()
        {
            // Polls every 100 ms and blocks the calling thread, which is why Close runs it on a
            // background task. The pending download is cancelled only after execution stops.
            while (_facade.IsExecutionRunning())
            {
                System.Threading.Thread.Sleep(100);
            }

            _facade.CancelCurrentDownloadProcess();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is installation process initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialze; otherwise, <c>false</c>.
        /// </value>
        public bool IsInstallationProcessInitialized
        {
            get => _isInstallationProcessInitialized;
            set
            {
                _isInstallationProcessInitialized = value;
                RaisePropertyChanged("IsInstallationProcessInitialized");
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        internal void Close()
        {
            // Nothing is cancelled unless the user confirms. Both counters are set back to 1 so
            // the parity checks read as running.
            if (WarningBeforeClose())
            {
                EnableCancelBtn = false;
                _facade.CancelInstallerAction();
                _facade.StopDownloadChannel();
                PauseBtnVisibility = 1;
                ResumeBtnVisibility = 1;

                // ProgressFinished, Cleanup and the page switch all run on this background task,
                // not on the UI thread.
                _ = Task.Factory.StartNew(() =>
                {
                    WaitUntilCurrentBackgroundWorkerComplete();
                    ProgressFinished = true;
                    Cleanup();
                    SwitchToPage();
                });
            }
            else
            {
                CancelBtnStatusVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Switches to the page.
        /// </summary>
        internal void SwitchToPage()
        {
            // Pending actions lead to the recovery page; otherwise the landing page is shown.
            if (_facade.GetPendingActions().Count > 0)
            {
                StateService.SwitchState<RecoveryComponentViewModel>();
                return;
            }

            StateService.SwitchState<LandingViewModel>();
        }

        /// <summary>
        /// Warnings this instance.
        /// </summary>
        /// <returns> The status for warning before close.</returns>
        internal bool WarningBeforeClose()
        {
            // The cancel status is shown before asking. Close collapses it again if the user
            // declines.
            CancelBtnStatusVisibility = Visibility.Visible;

            if (_popUp.Warning(ProgressStrings.DoYouWantStopCurrentProcess, MessageBoxOption.YesNo) != Utilities.MessageBoxResult.Yes)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Changes the timer action.
        /// </summary>
        /// <param name="status">if set to <c>true</c> [enable timer].</param>
        private void ChangeTimerAction(bool status)
        {
            if (status)
            {
                _statusDurationTimer.Start();
                return;
            }

            if (_statusDurationTimer.Enabled)
            {
                _statusDurationTimer.Stop();
            }
        }

        /// <summary>
        /// Closes the current state.
        /// </summary>
        public override void CloseCurrentState()
        {
            // The UI changes and the cancel go through the dispatcher wrapper. ShutDown is called
            // only after the Invoke call returns.
            _dispatcherWrapper.Invoke(() =>
            {
                CancelBtnStatusVisibility = Visibility.Visible;
                ShowOrHidePauseOrResumeStatus = false;
                _facade.CancelInstallerAction();
                PauseBtnVisibility = 1;
                ResumeBtnVisibility = 1;
            });
            _dispatcherWrapper.ShutDown();
        }

        /// <summary>
        /// Clean up the resource occupied.
        /// </summary>
        public override void Cleanup()
        {
            // Can run more than once, from both NavigateNext and Close. It stops both timers but
            // leaves the facade event handlers attached; Dispose removes them.
            _facade.ResetCancellationStatus();
            _statusDurationTimer.Stop();
            _installerTimer?.Stop();
        }

        #endregion Pause and Resume Time

        /// <summary>
        /// Gets or sets the advertisement source.
        /// </summary>
        /// <value>
        /// The advertisement source.
        /// </value>
        public string AdvertisementSource
        {
            get => _advertisementSource;
            set
            {
                _advertisementSource = value;
                RaisePropertyChanged("AdvertisementSource");
            }
        }

        /// <summary>
        /// Gets the advertisement path for selected version.
        /// </summary>
        /// <returns> The advertisement version to be displayed .</returns>
        public string GetAdvertisementPathForSelectedVersion()
        {
            try
            {
                // No selected version, or one without an advertisement, hides the banner. On an
                // exception the method logs and returns an empty path, leaving HideAd as it was.
                if (_facade.GetSelectedVersion() == null || _facade.GetSelectedVersion().HasAdvertisement == false)
                {
                    HideAd = true;
                    return string.Empty;
                }
                string advertismentImagePath = _facade.GetAdvertisementVersionSpecificDataPath();

                if (_fileSystemManager.FileExists(advertismentImagePath))
                {
                    return advertismentImagePath;
                }

                HideAd = true;
                return string.Empty;
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the hide advertisement RelayCommand.
        /// </summary>
        public RelayCommand HideAdvertisement
        {
            get => (_hideAdvertisement ?? (_hideAdvertisement = new RelayCommand(HideAdvertisementBanner)));

            set => _hideAdvertisement = value;
        }

        /// <summary>
        /// The hide ad.
        /// </summary>
        private bool _hideAd;

        /// <summary>
        /// Gets or sets a value indicating whether [hide advertisement].
        /// </summary>
        /// <value>
        /// <c>true</c> if [hide advertisement]; otherwise, <c>false</c>.
        /// </value>
        public bool HideAd
        {
            get => _hideAd;
            set
            {
                _hideAd = value;
                RaisePropertyChanged("HideAd");
            }
        }

        /// <summary>
        /// Hides the advertisement banner.
        /// </summary>
        public void HideAdvertisementBanner()
        {
            HideAd = true;
        }

        /// <summary>
        /// Disposes the progress view model.
        /// </summary>
        public void Dispose()
        {
            // The status timer is disposed here, while the installer timer is only stopped.
            UnSubscribeComponentServiceEvents();
            _statusDurationTimer.Dispose();
            _installerTimer?.Stop();
        }

        /// <summary>
        /// Creates the taskbar progress.
        /// </summary>
        private void CreateTaskbarProgress()
        {
            try
            {
                // Averages only the bars in use. A bar counts once its total is set, or, for help,
                // once its progress is above zero. Example: download 100, install 40 and no help
                // give (100 + 40) / 2 = 70. Convert.ToInt32 rounds halves to even.
                double progress = 0;
                int progressCount = 0;

                if (DownloadsTotal > 0)
                {
                    progressCount++;
                    progress += DownloadProgress;
                }

                if (InstallTotal > 0)
                {
                    progressCount++;
                    progress += InstallProgress;
                }

                if (HelpProgress > 0)
                {
                    progressCount++;
                    progress += HelpProgress;
                }

                if (progressCount > 0)
                {
                    TaskbarProgressServices.SetProgressValue(Convert.ToInt32(Convert.ToInt32(progress / progressCount)), 100);
                    TaskbarProgressServices.SetProgressState(TaskbarProgressBarStatus.Normal);

                    // An even resume count switches the taskbar to the paused state after the
                    // value is set.
                    if ((ResumeBtnVisibility % 2) == 0)
                    {
                        TaskbarProgressServices.SetProgressState(TaskbarProgressBarStatus.Paused);
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the taskbar progress.
        /// </summary>
        private void ResetTaskBar()
        {
            try
            {
                // Only the value is reset, and failures are ignored so the completion and
                // navigation steps continue.
                TaskbarProgressServices.SetProgressValue(0, 100);
            }
            catch (Exception)
            {
            }
        }
    }
}
