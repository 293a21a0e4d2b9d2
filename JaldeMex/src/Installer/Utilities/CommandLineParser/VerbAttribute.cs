using System;

namespace JaldeMex.Installer.Utilities.CommandLineParser
{
    /// <summary>
    /// Marks a class as a command line command, selected by the first argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VerbAttribute : Attribute
    {
        /// <summary>
        /// The name is compared exactly, case included, with the first argument, and general help
        /// lists it without a '--' prefix.
        /// </summary>
        public VerbAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the command name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the help text.
        /// </summary>
        public string HelpText { get; set; }
    }
}
