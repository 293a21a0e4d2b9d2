/*
 * Sends a progress fraction and a progress state to the taskbar button of the WPF main window.
 * Both public methods hand a setter to Update, which runs it on the application's dispatcher and
 * creates the window's TaskbarItemInfo on first use.
 */
using System;
using System.Windows;
using System.Windows.Shell;

namespace JaldeMex.Installer.Helper
{
    /// <summary>
    /// The members reuse the WPF TaskbarItemProgressState values, so the cast in SetProgressState
    /// maps across directly; only these two states are offered.
    /// </summary>
    public enum TaskbarProgressBarStatus
    {
        Normal = TaskbarItemProgressState.Normal,
        Paused = TaskbarItemProgressState.Paused
    }

    /// <summary>
    /// Shows the progress on the main window's taskbar button; does nothing without a WPF application.
    /// </summary>
    public static class TaskbarProgressServices
    {
        public static void SetProgressValue(int value, int max)
        {
            // The double cast keeps the fraction out of integer division: value 30 with max 120
            // gives 0.25, where int division would give 0.
            Update(info => info.ProgressValue = (double)value / max);
        }

        public static void SetProgressState(TaskbarProgressBarStatus status)
        {
            Update(info => info.ProgressState = (TaskbarItemProgressState)status);
        }

        private static void Update(Action<TaskbarItemInfo> update)
        {
            var application = Application.Current;
            // Invoke runs synchronously on the UI thread, so a caller on a background task waits
            // until the taskbar has been updated.
            application?.Dispatcher.Invoke(() =>
            {
                var window = application.MainWindow;
                if (window != null)
                {
                    // The first call creates and attaches a TaskbarItemInfo, and later calls reuse
                    // it.
                    update(window.TaskbarItemInfo ?? (window.TaskbarItemInfo = new TaskbarItemInfo()));
                }
            });
        }
    }
}
