/*
 * Creates the installer log file and checks that a message passed to Info ends up in it.
 */
using System;
using System.IO;
using System.Threading;
using JaldeMex.Installer.Logging;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void CreateLogFileThenInfoWritesTheMessageToTheLogFile()
        {
            UpdateLog.CreateLogFile();
            string path = UpdateLog.GetInstallerLogFilePath();
            Assert.True(File.Exists(path), path);

            string message = "log test " + Guid.NewGuid();
            UpdateLog.Info(message);

            string text = "";
            // Polls up to 300 times at 100 ms, about 30 seconds, so a write that lands after Info
            // returns is still seen; FileShare.ReadWrite lets the test read while the logger still
            // holds the file open.
            for (int i = 0; i < 300 && !text.Contains(message); i++)
            {
                Thread.Sleep(100);
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    text = reader.ReadToEnd();
                }
            }
            Assert.Contains(message, text);
        }
    }
}
