using JaldeMex.Installer.ViewModels;

namespace JaldeMex.Installer.Services
{
    /// <summary>
    /// Switches the page that the main window shows.
    /// </summary>
    public interface IStateService
    {
        ViewModelBase State { get; set; }

        /// <summary>
        /// Pages navigate by type; no instance is passed in.
        /// </summary>
        void SwitchState<T>() where T : ViewModelBase;

        void GoToLastState();
    }
}
