/*
 * Declares the Collect-LogFiles verb, whose single required option is the path of the zip file to
 * create.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Collect-LogFiles", HelpText = "Collect log files into a zip file")]
    public class CollectLogFiles : OptionsHelper
    {
        [Option("zipFilePath", Required = true, HelpText = "Path of the zip file to be created (example: C:\\ExampleFolder\\Logs.zip)")]
        public string ZipFilePath { get; set; }
    }
}
