#define TRACE
using log4net;
using log4net.Appender;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace JaldeMex.Installer.Logging
    {
    public class UpdateLog
        {
        #region "UpdateLog Variables"
        
        private static readonly ILog Log = log4net.LogManager.GetLogger("Installer");
        private static readonly ILog LogMsi = log4net.LogManager.GetLogger("Installer_MSI");
        private static readonly ILog LogSeco = log4net.LogManager.GetLogger("SECO");
        
        /// <summary>
        /// Ends with a separator so the plain string concatenations in the fallbacks below still
        /// form a valid file path.
        /// </summary>
        private static readonly string InstallerDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JaldeMex", "WebInstaller") + Path.DirectorySeparatorChar;
        private const string LogFileName = "JaldeMexSoftwareInstaller.log";
        private const string MsiLogFileName = "JaldeMexSoftwareInstaller_Msi.log";
        private const string SecoLogFileName = "Seco.log";

        #endregion "UpdateLog Variables"

        /// <summary>
        /// Returns the install directory path along with installer log file name
        /// </summary>
        /// <returns></returns>
        public static string GetInstallerLogFilePath()
            {
            try
                {
                return Path.Combine(InstallerDirectoryPath, LogFileName);
                }
            catch (Exception)
                {
                return InstallerDirectoryPath + @"JaldeMexSoftwareInstaller.log";
                }
            }

        /// <summary>
        /// Returns the MSI install directory path
        /// </summary>
        /// <returns></returns>
        public static string GetMsiInstallerDirectoryPath()
            {
            return InstallerDirectoryPath;
            }

        public static void Error(string message)
            {
            // The write runs on a pool task, so the caller returns before it happens, the order
            // between calls is not guaranteed, and exceptions stay on the task.
            Task.Factory.StartNew(() =>
            {
                Log.Error(message);
            });
            }

        public static void Info(string message)
            {
            Task.Factory.StartNew(() =>
            {
                // Also goes to trace listeners, since TRACE is defined at the top of this file.
                Trace.WriteLine(message);
                Log.Info(message);
            });
            }

        /// <summary>
        /// Write MSI log
        /// </summary>
        /// <param name="message"></param>
        public static void WriteMsiLog(string message, string fileName)
            {
            Task.Factory.StartNew(() =>
            {
                // Retargets a shared appender, so later LogMsi writes go to this file until the
                // next call. For example, "setup" gives setup_Msi.log in the installer directory.
                ChangeLogFileName("RollingLogFileAppender2", Path.Combine(GetMsiInstallerDirectoryPath(), fileName + "_Msi.log"));
                LogMsi.Info(message);
            });
            }

        /// <summary>
        /// Change Log File Name, dynamically
        /// </summary>
        /// <param name="appenderName"></param>
        /// <param name="newFilename"></param>
        /// <returns></returns>
        private static bool ChangeLogFileName(string appenderName, string newFilename)
            {
            foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
                {
                // The name match is exact and case-sensitive. ActivateOptions is needed for the
                // new File value to take effect.
                if (appender.Name.Equals(appenderName) && appender is FileAppender)
                    {
                    (appender as FileAppender).File = newFilename;
                    (appender as FileAppender).ActivateOptions();
                    return true;
                    }
                }
            // False when no file appender has that name. The caller ignores it and logs through
            // the current configuration.
            return false;
            }

        /// <summary>
        /// This method will be called once during installer initialzation to create the Logging file, if it does not exits.
        /// </summary>
        public static void CreateLogFile()
            {
            // Holds the full log file path, not a folder.
            string logFolderPath = GetInstallerLogFilePath();
            try
                {
                if (!File.Exists(logFolderPath))
                    {
                    var directory = Directory.GetParent(logFolderPath)?.FullName;
                    if (!Directory.Exists(directory))
                        {
                        Directory.CreateDirectory(directory);
                        }
                    // Disposing at once closes the handle so log4net can open the file.
                    using (File.Create(logFolderPath))
                        {
                        }
                    }
                // Runs whether or not the file was just created. Any failure in this method is
                // swallowed.
                UpdateLogFileDetails.UpdateLogFileHostName();
                }
            catch (Exception)
                {
                }
            }

        /// <summary>
        /// Returns the install directory path along with SECO log file name
        /// </summary>
        /// <returns></returns>
        public static string GetSecoLogFilePath()
            {
            try
                {
                return Path.Combine(InstallerDirectoryPath, SecoLogFileName);
                }
            catch (Exception)
                {
                return InstallerDirectoryPath + @"Seco.log";
                }
            }

        /// <summary>
        /// This method for SECO log error content
        /// </summary>
        /// <param name="message"></param>
        public static void ErrorSeco(string message)
            {
            Task.Factory.StartNew(() =>
            {
                LogSeco.Error(message);
            });
            }

        /// <summary>
        /// This method for SECO log info content
        /// </summary>
        /// <param name="message"></param>
        public static void InfoSeco(string message)
            {
            Task.Factory.StartNew(() =>
            {
                LogSeco.Info(message);
            });
            }
        
        /// <summary>
        /// This method will be called once during seco logger initialzation to create the Logging file, if it does not exits.
        /// </summary>
        public static void CreateSecoLogFile()
            {
            string logFolderPath = GetSecoLogFilePath();
            try
                {
                // No directory is created here, so it must already exist. Otherwise Create throws
                // and the exception is swallowed.
                if (!File.Exists(logFolderPath))
                    {
                    using (File.Create(logFolderPath))
                        {
                        }
                    }
                UpdateLogFileDetails.UpdateLogFileHostName();
                }
            catch (Exception)
                {
                }
            }
        }
    }
