using System;

namespace JaldeMex.Installer.Utilities.CommandLineParser
{
    /// <summary>
    /// Marks a property of a command class as a command line option ('--name value' or '--name=value').
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        /// <summary>
        /// The parser finds an argument by its start, so '--sourcePath' also matches an option
        /// named 'source'. Default goes through Convert.ChangeType, so it must convert to the
        /// property type.
        /// </summary>
        public OptionAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the option name without the leading '--'.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the option must be given.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets the value used when the option is not given.
        /// </summary>
        public object Default { get; set; }

        /// <summary>
        /// Gets or sets the help text.
        /// </summary>
        public string HelpText { get; set; }

        /// <summary>
        /// Gets or sets the separator of a list value; '\0' for a single value.
        /// </summary>
        public char Separator { get; set; }
    }
}
