using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.DependencyInjection;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Services;
using JaldeMex.Installer.Tests;
using JaldeMex.Installer.Utilities;
using JaldeMex.Platform.DigitalSignatures.Common;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JaldeMex.Installer.ViewModels.Tests
{
    /// <summary>
    /// Joins the view models as the installer window's host would: the real Facade and every page in the Ioc container,
    /// with the download server stand-in (stubs/downloadserver) serving the sample catalogue as the engine tests run it. The window's
    /// own parts (message boxes, UI thread, page switcher) are the recording doubles below.
    /// </summary>
    public sealed class WindowHost : IDisposable
    {
        /// <summary>
        /// Built in a field initializer, so it runs before the container exists. It is disposed
        /// after the container in Dispose.
        /// </summary>
        private readonly DownloadServerStandIn _catalogue = new DownloadServerStandIn();
        private readonly ServiceProvider _services;

        public WindowHost()
        {
            // Every page is a singleton, so SwitchState hands back the same instance each time and
            // state set on a page survives leaving it. LocViewModel is transient: each request
            // gets a new one.
            _services = new ServiceCollection()
                .AddSingleton<IFacade, Facade>()
                .AddSingleton<IPopUp, PopUp>()
                .AddSingleton<IDispatcherWrapper, Dispatcher>()
                .AddSingleton<IDispatcherProcess, Processes>()
                .AddSingleton<IFileSystemManager, FileSystemManager>()
                .AddSingleton<LandingViewModel>()
                .AddSingleton<InstallNewSoftwareViewModel>()
                .AddSingleton<ModifyInstalledSoftwareViewModel>()
                .AddSingleton<FeatureSelectionViewModel>()
                .AddSingleton<EulaViewModel>()
                .AddSingleton<RecoveryComponentViewModel>()
                .AddSingleton<CreateOfflineMediumViewModel>()
                .AddSingleton<AddOnViewModel>()
                .AddTransient<LocViewModel>()
                .BuildServiceProvider();
            // The toolkit's default Ioc can be configured only once per process; a second
            // WindowHost would throw here. That is why this class is shared as a collection
            // fixture.
            Ioc.Default.ConfigureServices(_services);
            // This is a static property, shared by every test. Pages is already set here because
            // auto-property initializers run before the constructor body.
            StateViewModel.StateService = Pages;
        }

        public IFacade Facade => Ioc.Default.GetService<IFacade>();

        /// <summary>
        /// The cast holds only because IPopUp is registered as this PopUp.
        /// </summary>
        public PopUp PopUp => (PopUp)Ioc.Default.GetService<IPopUp>();

        public Pages Pages { get; } = new Pages();

        public string InstallRoot => _catalogue.InstallRoot;

        public void Dispose()
        {
            // The container goes first, so its disposable singletons are released while the
            // catalogue is still up.
            _services.Dispose();
            _catalogue.Dispose();
        }
    }

    /// <summary>
    /// All tests in the "window" collection share one WindowHost, and so one configured Ioc.
    /// </summary>
    [CollectionDefinition("window")]
    public class WindowCollection : ICollectionFixture<WindowHost>
    {
    }

    /// <summary>
    /// Answers every message box with <see cref="Answer"/> and keeps the messages; a file dialog is cancelled.
    /// </summary>
    public sealed class PopUp : IPopUp
    {
        public MessageBoxResult Answer { get; set; } = MessageBoxResult.Yes;

        public List<string> Messages { get; } = new List<string>();

        private MessageBoxResult Show(string message)
        {
            Messages.Add(message);
            return Answer;
        }

        public MessageBoxResult Info(string message, MessageBoxOption option = MessageBoxOption.Ok) => Show(message);

        public MessageBoxResult Warning(string message, MessageBoxOption option = MessageBoxOption.Ok) => Show(message);

        public MessageBoxResult Error(string message, MessageBoxOption option = MessageBoxOption.Ok) => Show(message);

        public bool WarningWithButtonName(string message, string okButtonName, string cancelButtonName, MessageBoxOption option)
        {
            var answer = Show(message);
            // Only Ok and Yes count as confirming. No or Cancel returns false.
            return answer == MessageBoxResult.Ok || answer == MessageBoxResult.Yes;
        }

        public MessageBoxResult Custom(string message, string title, MessageBoxOption option) => Show(message);

        public MessageBoxResult OpenDialog(string message, string title, string okButtonName, string cancelButtonName) => Show(message);

        /// <summary>
        /// Recorded as, for example, "3 of 10".
        /// </summary>
        public void OpenDialogForDigitalSigniture(IDigitalSignaturesService digitalSignaturesService, int unverifiedFiles, int numberOfFiles) =>
            Show(unverifiedFiles + " of " + numberOfFiles);

        public string FormsFolderBrowserDialog() => string.Empty;

        public string FormsSaveFileDialog() => string.Empty;

        public string FormsSaveFileDialogJson(string defaultFileName) => string.Empty;

        public string FormsOpenFileDialog() => string.Empty;

        public string FormsOpenFileDialogWithParameters(string defaultExtension, string filter) => string.Empty;
    }

    /// <summary>
    /// Runs background work and UI work at once on the calling thread.
    /// </summary>
    public sealed class Dispatcher : IDispatcherWrapper
    {
        public object MainWindow() => null;

        /// <summary>
        /// Runs synchronously, so background work has finished before the caller's next line and
        /// asserts can follow directly.
        /// </summary>
        public void StartNew(Action action) => action();

        public void Invoke(Action action) => action();

        public void QuitProgram()
        {
        }

        public void ShutDown()
        {
        }
    }

    /// <summary>
    /// Starts no process.
    /// </summary>
    public sealed class Processes : IDispatcherProcess
    {
        public void StartProcess(string path, bool hideWindow)
        {
        }

        public void StartRestartProcess()
        {
        }
    }

    /// <summary>
    /// The page switcher of the main window (MainViewModel, whose constructor needs WPF's PresentationFramework).
    /// </summary>
    public sealed class Pages : IStateService
    {
        public ViewModelBase State { get; set; }

        public void SwitchState<T>() where T : ViewModelBase => State = Ioc.Default.GetService<T>();

        /// <summary>
        /// Always returns to LandingViewModel, whichever page was shown before.
        /// </summary>
        public void GoToLastState() => State = Ioc.Default.GetService<LandingViewModel>();
    }
}
