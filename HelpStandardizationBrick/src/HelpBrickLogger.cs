global using Logger = HelpStandardizationBrick.HelpBrickLogger;
using log4net;

namespace HelpStandardizationBrick
{
    /// <summary>
    /// Logger of the help brick, also used under the name Logger; writes to the host's log4net configuration.
    /// </summary>
    internal static class HelpBrickLogger
    {
        /// <summary>
        /// One logger named after this class serves all callers, so log4net settings for this type
        /// apply to every message.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(HelpBrickLogger));

        internal static void Info(string message) => Log.Info(message);

        internal static void Warn(string message) => Log.Warn(message);

        internal static void Error(string message) => Log.Error(message);

        internal static void Fatal(string message) => Log.Fatal(message);
    }
}
