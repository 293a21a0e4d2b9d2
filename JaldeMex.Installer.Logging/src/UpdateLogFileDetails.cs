/*
 * Loads log4net settings from a Log4NetConfig.xml file and publishes the machine name as the
 * global "host" property, silently ignoring any failure.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Reflection;

namespace JaldeMex.Installer.Logging
    {
    public class UpdateLogFileDetails
        {
        /// <summary>
        /// Updates Host Name for logging with UpdateLogFileDetails
        /// </summary>
        public static void UpdateLogFileHostName()
            {
            try
                {
                // The file is looked up beside the assembly of the calling method, so the caller's
                // location decides which configuration is read.
                XmlConfigurator.Configure(new FileInfo(Path.Combine(Directory.GetParent(Assembly.GetCallingAssembly().Location).FullName, "Log4NetConfig.xml")));
                GlobalContext.Properties["host"] = Environment.MachineName;
                }
            catch (Exception)
                {
                }
            }
        }
    }
