using System;

namespace HelpStandardizationBrick
{
    /// <summary>
    /// Stands in for the help management window, a WPF window whose view is not part of this build (WPF does not run
    /// on Mono, and a type derived from a WPF window would keep HelpManagementBL from loading). Showing it fails.
    /// </summary>
    internal class HelpManagementWindowView
    {
        public object DataContext { get; set; }

        public double Top { get; set; }

        public double Left { get; set; }

        public bool IsVisible { get; private set; }

        public void Show()
        {
            // Always throws, so callers that show the window must catch NotSupportedException;
            // IsVisible therefore never becomes true.
            throw new NotSupportedException("The help management window is not part of this build.");
        }

        public void Activate()
        {
        }

        public void Close()
        {
        }
    }
}
