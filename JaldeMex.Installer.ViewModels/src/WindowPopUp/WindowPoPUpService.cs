using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.ViewModels;

namespace JaldeMex.Installer.WindowPopUp
{
    /// <summary>
    /// Shows a <see cref="PopupWindowViewModel"/> in a modal window and returns the result of its <see cref="DialogStatus"/>.
    /// The window (a view) sets <see cref="Service"/>; it is not part of the view models.
    /// </summary>
    public abstract class WindowPoPUpService
    {
        /// <summary>
        /// Static and null until the window assigns it; SettingsViewModel calls OpenDialog through
        /// it.
        /// </summary>
        public static WindowPoPUpService Service { get; set; }

        public abstract MessageBoxResult OpenDialog(PopupWindowViewModel popupWindowViewModel);
    }
}
