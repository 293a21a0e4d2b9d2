using System;

namespace JaldeMex.Installer.Helper
{
    /// <summary>
    /// The installer window's UI thread and background tasks; the window hands in the implementation.
    /// </summary>
    public interface IDispatcherWrapper
    {
        /// <summary>
        /// The main window, or null when there is none.
        /// </summary>
        object MainWindow();

        /// <summary>
        /// Runs the action on a background task.
        /// </summary>
        void StartNew(Action action);

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        void Invoke(Action action);

        /// <summary>
        /// The window's implementation defines both ways of ending the program; nothing here says
        /// how QuitProgram and ShutDown differ.
        /// </summary>
        void QuitProgram();

        void ShutDown();
    }
}
