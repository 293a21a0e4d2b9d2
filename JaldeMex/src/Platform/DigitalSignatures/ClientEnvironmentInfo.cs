/*
 * Holds the product name, version, development flag and event log source name, all checked at
 * construction. It also holds a delegate that supplies the log file path on request and an
 * optional shared certificates sub-path.
 */
using System;

namespace JaldeMex.Platform.DigitalSignatures
{
    public sealed class ClientEnvironmentInfo
    {
        private readonly Func<string> getLogFilePath;

        /// <summary>
        /// Runs the six-argument constructor's checks first and then also requires a non-empty
        /// path. With the other constructor, ToolsSharedCertificatesSubPath stays null.
        /// </summary>
        public ClientEnvironmentInfo(string productName, Version productVersion, bool isDevelopmentVersion, Version developmentVersionMarker, string eventLogSourceName, Func<string> getLogFilePath, string additionalSharedCertificatesPath)
            : this(productName, productVersion, isDevelopmentVersion, developmentVersionMarker, eventLogSourceName, getLogFilePath)
        {
            if (string.IsNullOrEmpty(additionalSharedCertificatesPath))
                throw new ArgumentNullException(nameof(additionalSharedCertificatesPath));

            ToolsSharedCertificatesSubPath = additionalSharedCertificatesPath;
        }

        public ClientEnvironmentInfo(string productName, Version productVersion, bool isDevelopmentVersion, Version developmentVersionMarker, string eventLogSourceName, Func<string> getLogFilePath)
        {
            if (string.IsNullOrEmpty(productName))
                throw new ArgumentNullException(nameof(productName));
            if (productVersion == null)
                throw new ArgumentNullException(nameof(productVersion));
            // Only null is rejected here, so an empty event log source name is accepted, unlike
            // the product name.
            if (eventLogSourceName == null)
                throw new ArgumentNullException(nameof(eventLogSourceName));
            if (getLogFilePath == null)
                throw new ArgumentNullException(nameof(getLogFilePath));

            ProductName = productName;
            ProductVersion = productVersion;
            IsDevelopmentVersion = isDevelopmentVersion;
            EventLogSourceName = eventLogSourceName;
            this.getLogFilePath = getLogFilePath;
        }

        public bool IsDevelopmentVersion { get; private set; }

        public string ProductName { get; private set; }

        public Version ProductVersion { get; private set; }

        public string EventLogSourceName { get; private set; }

        public string ToolsSharedCertificatesSubPath { get; private set; }

        public string GetLogFileName()
        {
            // The delegate runs on every call, so the returned path can differ between calls.
            return getLogFilePath.Invoke();    
        }
    }
}
