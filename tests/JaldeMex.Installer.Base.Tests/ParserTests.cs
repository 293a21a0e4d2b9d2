/*
 * Checks the command-line parser against a sample verb class whose attributes give each option a
 * name, default, required flag and list separator. ParseArguments returns either a filled verb
 * instance or, with no arguments, a Helper listing the verbs.
 */
using System.Collections.Generic;
using JaldeMex.Installer.Utilities.CommandLineParser;
using JaldeMex.Installer.Utilities.CommandLineParser.Options;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
{
    public class ParserTests
    {
        [Verb("Install-Sets", HelpText = "Install sets")]
        public class InstallSets
        {
            [Option("productId", Required = true, HelpText = "Id of the product")]
            public string ProductId { get; set; }

            [Option("source", Default = "Online", Required = false)]
            public string Source { get; set; }

            [Option("sets", Separator = ';', Required = true)]
            public IEnumerable<string> Sets { get; set; }

            [Option("ignorePendingActions", Required = false, Default = false)]
            public bool IgnorePendingActions { get; set; }
        }

        [Fact]
        public void ParsesVerbWithItsOptions()
        {
            // Options are accepted both as --name value and as --name=value; --sets is split at
            // ';', a bare --ignorePendingActions sets the bool to true, and the absent --source
            // takes its Default Online.
            var command = (InstallSets)Parser.ParseArguments(new[] { "Install-Sets", "--productId", "P1", "--sets=A;B", "--ignorePendingActions" }, typeof(InstallSets));

            Assert.Equal("P1", command.ProductId);
            Assert.Equal("Online", command.Source);
            Assert.Equal(new[] { "A", "B" }, command.Sets);
            Assert.True(command.IgnorePendingActions);
        }

        [Fact]
        public void NoArgumentsShowTheHelpListingTheVerbs()
        {
            var help = (Helper)Parser.ParseArguments(new string[0], typeof(InstallSets));
            // The help lists the verb plus the built-in --help and --version entries, with
            // descriptions in the same order, so index 0 holds the verb's HelpText.
            Assert.Equal(new[] { "Install-Sets", "--help", "--version" }, help.Options);
            Assert.Equal("Install sets", help.OptionDescriptions[0]);
        }
    }
}
