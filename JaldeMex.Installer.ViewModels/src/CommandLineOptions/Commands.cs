/*
 * Declares the verbs and options that the command-line parser maps start arguments onto. Each
 * class is one verb, and each attributed property receives the value of its named option. Nothing
 * here runs on its own: the parser fills an instance of the matching class.
 */
using System.Collections.Generic;
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.CommandLineOptions
{
    // The commands the installer window starts with (MainViewModel.SwitchToPage), e.g. "OpenAddOnPage --product P --version 1.0.0.0".

    [Verb("Options", HelpText = "Opens the add-on page for a component file (double click on a .seco or .package file)")]
    public class Options
    {
        [Option("path", Required = true, HelpText = "Path of the component file")]
        public string Path { get; set; }
    }

    /// <summary>
    /// OpenAddOnPage and OpenCustomizePage declare the same two required product and version
    /// options, each in its own class.
    /// </summary>
    [Verb("OpenAddOnPage", HelpText = "Opens the add-on page of an installed product version")]
    public class OpenAddOnPage
    {
        [Option("product", Required = true, HelpText = "Id of the installed product")]
        public string Product { get; set; }

        [Option("version", Required = true, HelpText = "Installed version of the product")]
        public string Version { get; set; }
    }

    [Verb("OpenCustomizePage", HelpText = "Opens the customize page of an installed product version and installs the given components")]
    public class OpenCustomizePage
    {
        [Option("product", Required = true, HelpText = "Id of the installed product")]
        public string Product { get; set; }

        [Option("version", Required = true, HelpText = "Installed version of the product")]
        public string Version { get; set; }

        /// <summary>
        /// The ';' separator splits one argument into several values, so "--components A;B" fills
        /// Components with "A" and "B".
        /// </summary>
        [Option("components", Required = true, Separator = ';', HelpText = "Names of the components to install (example: A;B)")]
        public IEnumerable<string> Components { get; set; }
    }

    [Verb("FullInstall", HelpText = "Installs a product version completely")]
    public class FullInstall
    {
        /// <summary>
        /// Source is the only option of these verbs not marked Required, so a full install can be
        /// requested without it.
        /// </summary>
        [Option("source", HelpText = "Online, or the path of a ProductList.sepl")]
        public string Source { get; set; }

        [Option("product", Required = true, HelpText = "Id of the product")]
        public string Product { get; set; }

        [Option("version", Required = true, HelpText = "Version of the product")]
        public string Version { get; set; }
    }
}
