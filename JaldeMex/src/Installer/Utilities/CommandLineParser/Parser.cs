using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using JaldeMex.Installer.Utilities.CommandLineParser.Options;

namespace JaldeMex.Installer.Utilities.CommandLineParser
{
    /// <summary>
    /// Maps the arguments to a new instance of the supported type whose VerbAttribute name equals
    /// the first argument. Help and version requests give a Helper or VersionInfo instead. The
    /// result is null when no verb matches.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Represents the command option to show the general command line help.
        /// </summary>
        public const string HELP_ATTRIBUTE = "--help";

        /// <summary>
        /// Represents the description of '--help' command option.
        /// </summary>
        public const string HELP_DESCRIPTION = "Displays this help screen";

        /// <summary>
        /// Represents the  command option to show the command line version.
        /// </summary>
        public const string VERSION_ATTRIBUTE = "--version";

        /// <summary>
        /// Represents the description of '--version' command option.
        /// </summary>
        public const string VERSION_DESCRIPTION = "Displays CLI version information";

        /// <summary>
        /// Represents the command line attribute to decide whether the digital signature check alert has to be shown or not.
        /// </summary>
        public const string IGNORE_DIGITAL_SIGNATURE_CHECK_NOTIFICATION = "--ignoreDigitalSignatureCheckNotification";

        /// <summary>
        /// Represents the default return value when a command is not found.
        /// </summary>
        public const int ATTRIBUTE_NOT_FOUND = -1;

        /// <summary>
        /// Parses the command line arguments.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="supportedTypes">All supported types.</param>
        /// <returns></returns>
        public static object ParseArguments(IReadOnlyList<string> args, params Type[] supportedTypes)
        {
            // default to help command line, when no parameter provided.
            if (args.Count == 0)
            {
                // An empty command line is treated as '--help'.
                args = new[] { HELP_ATTRIBUTE };
            }

            //Create the command line option based on the command line argument
            object returnValue = null;
            // Only the help and version checks use the reduced list. A command still receives the
            // original args, where the switch is matched only by an option whose name it starts
            // with.
            var helpArgs = WithoutIntegrityCheckNotification(args);
            if (IsGeneralHelpRequested(helpArgs))
            {
                // command line: --help
                returnValue = CreateGeneralHelpCommand(supportedTypes);
            }
            else if (IsVersionInfoRequested(helpArgs))
            {
                // command line: --version
                returnValue = CreateVersionInfoCommand();
            }
            else if (IsCommandHelpRequested(helpArgs))
            {
                // command line: install --help
                returnValue = CreateHelpCommand(helpArgs, supportedTypes);
            }
            else
            {
                // command line: install --target d:\temp --source d:\setup\project.xml ...etc.
                foreach (var supportedType in supportedTypes)
                {
                    var verbAttribute = GetVerbAttribute(supportedType);

                    // The verb must be the first argument and match exactly, case included. Types
                    // without a VerbAttribute are skipped.
                    if (verbAttribute == null || verbAttribute.Name != args[0])
                    {
                        continue;
                    }

                    // Each command type needs a public parameterless constructor.
                    var typeInstance = Activator.CreateInstance(supportedType);
                    returnValue = InitializeOption(args, supportedType, typeInstance);
                    break;
                }
            }

            // Null when no supported type has the verb given in args[0].
            return returnValue;
        }


        /// <summary>
        /// The arguments without the integrity check's switch and its value, which may accompany --help and --version
        /// (the switch is read by <see cref="GetIntegrityChectNotificationVisibility"/>).
        /// </summary>
        private static IReadOnlyList<string> WithoutIntegrityCheckNotification(IReadOnlyList<string> args)
        {
            var list = args.ToList();
            var index = list.IndexOf(IGNORE_DIGITAL_SIGNATURE_CHECK_NOTIFICATION);
            if (index > ATTRIBUTE_NOT_FOUND)
            {
                // The next argument is taken as the switch's value unless it starts with '--'. For
                // example, ["--help", switch, "true"] loses two items and leaves ["--help"].
                list.RemoveRange(index, index + 1 < list.Count && !list[index + 1].StartsWith("--") ? 2 : 1);
            }
            // The '--switch=value' form is a single argument, so it is dropped whole.
            return list.Where(a => !a.StartsWith(IGNORE_DIGITAL_SIGNATURE_CHECK_NOTIFICATION + "=")).ToList();
        }

        /// <summary>
        /// Determines whether [is general help requested] [the specified args].
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>
        ///   <c>true</c> if [is general help requested] [the specified args]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsGeneralHelpRequested(IReadOnlyList<string> args)
        {
            // command line: --help
            if (args.Count == 1 && args[0] == HELP_ATTRIBUTE)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is version information requested] [the specified arguments].
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>
        ///   <c>true</c> if [is version information requested] [the specified arguments]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsVersionInfoRequested(IReadOnlyList<string> args)
        {
            // command line: --version
            if (args.Count == 1 && args[0] == VERSION_ATTRIBUTE)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the general help command.
        /// </summary>
        /// <param name="supportedTypes">All supported types.</param>
        /// <returns></returns>
        private static object CreateGeneralHelpCommand(Type[] supportedTypes)
        {
            var generalHelpCommand = new Helper
            {
                Title = GetVersionAndCopyrightInfo(),
                SubTitle = "Available CLI Commands"
            };

            foreach (var type in supportedTypes)
            {
                // Every supported type must carry a VerbAttribute here, because the result is used
                // without a null check.
                var verbAttribute = GetVerbAttribute(type);
                generalHelpCommand.Options.Add(verbAttribute.Name);
                generalHelpCommand.OptionDescriptions.Add(verbAttribute.HelpText);
            }

            // Options and OptionDescriptions are paired by index, so each Add to one needs a
            // matching Add to the other.
            generalHelpCommand.Options.Add(HELP_ATTRIBUTE);
            generalHelpCommand.OptionDescriptions.Add(HELP_DESCRIPTION);

            generalHelpCommand.Options.Add(VERSION_ATTRIBUTE);
            generalHelpCommand.OptionDescriptions.Add(VERSION_DESCRIPTION);

            return generalHelpCommand;
        }

        /// <summary>
        /// Determines whether [is command help requested] [the specified args].
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>
        ///   <c>true</c> if [is command help requested] [the specified args]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsCommandHelpRequested(IReadOnlyList<string> args)
        {
            // command line: install --help
            if (args.Count == 2 && Array.IndexOf(args.ToArray(), HELP_ATTRIBUTE) > ATTRIBUTE_NOT_FOUND)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the help command.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="supportedTypes">All supported types.</param>
        /// <returns></returns>
        private static object CreateHelpCommand(IReadOnlyList<string> args, Type[] supportedTypes)
        {
            // When args[0] names no verb, this Helper is returned empty, without a title.
            var helpCommand = new Helper();
            foreach (var type in supportedTypes)
            {
                var verbAttribute = GetVerbAttribute(type);
                if (verbAttribute != null && verbAttribute.Name == args[0])
                {
                    helpCommand.Title = GetVersionAndCopyrightInfo();
                    helpCommand.SubTitle = "Help Information for Command: " + verbAttribute.Name;

                    // Every public property of a command type must carry an OptionAttribute, here
                    // and in InitializeOption, because option is used without a null check.
                    var properties = type.GetProperties();
                    foreach (var prop in properties)
                    {
                        var attrs = prop.GetCustomAttributes(false);
                        var o = attrs.FirstOrDefault(a => a.GetType() == typeof(OptionAttribute));
                        var option = o as OptionAttribute;
                        var description = CreateOptionDescription(option);
                        // Options are listed with their '--' prefix; verbs are listed without one.
                        helpCommand.Options.Add("--" + option.Name);
                        helpCommand.OptionDescriptions.Add(description);
                    }

                    helpCommand.Options.Add(HELP_ATTRIBUTE);
                    helpCommand.OptionDescriptions.Add(HELP_DESCRIPTION);
                    break;
                }
            }

            return helpCommand;
        }

        /// <summary>
        /// Creates the version information command.
        /// </summary>
        /// <returns></returns>
        private static object CreateVersionInfoCommand()
        {
            var command = new VersionInfo
            {
                Title = GetVersionAndCopyrightInfo(),
                SubTitle = "CLI Version"
            };
            return command;
        }

        /// <summary>
        /// Creates the option description.
        /// </summary>
        /// <param name="option">The option.</param>
        /// <returns></returns>
        private static string CreateOptionDescription(OptionAttribute option)
        {
            // For example, Required with Default 5 and HelpText "Port" gives "Required. (Default:
            // 5) Port".
            var description = "";

            if (option.Required)
            {
                description += "Required. ";
            }

            if (option.Default != null)
            {
                description += "(Default: " + option.Default + ") ";
            }

            if (!string.IsNullOrEmpty(option.HelpText))
            {
                description += option.HelpText;
            }

            return description;
        }

        /// <summary>
        /// Gets the verb attribute.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private static VerbAttribute GetVerbAttribute(Type type)
        {
            // false: attributes of base classes are not inherited, so a subclass of a command type
            // has no verb of its own.
            var attrs = type.GetCustomAttributes(false);
            var verbAttr = attrs.FirstOrDefault(v => v.GetType() == typeof(VerbAttribute));
            if (verbAttr != null)
            {
                return verbAttr as VerbAttribute;
            }
            return null;
        }

        /// <summary>
        /// Initializes the option.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="type">The type.</param>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        private static object InitializeOption(IReadOnlyList<string> args, Type type, object instance)
        {
            var properties = type.GetProperties();
            foreach (var prop in properties)
            {
                var attrs = prop.GetCustomAttributes(false);
                var o = attrs.FirstOrDefault(a => a.GetType() == typeof(OptionAttribute));
                var option = o as OptionAttribute;

                // Get the argument index from the 'args' by 'option'.
                var argumentIndex = GetArgumentIndex(args, option);
                // When the option is absent, Required throws. Otherwise the Default is converted,
                // and with no Default the property keeps its initial value.
                if (argumentIndex == ATTRIBUTE_NOT_FOUND)
                {
                    if (option.Required)
                    {
                        throw new ArgumentException("Not specified value for required argument " + option.Name);
                    }

                    if (option.Default != null)
                    {
                        // Convert.ChangeType needs an IConvertible default; for example, "5"
                        // becomes 5 for an int property.
                        prop.SetValue(instance, Convert.ChangeType(option.Default, prop.PropertyType));
                    }
                }
                else if (args[argumentIndex].Contains("="))
                {
                    // The '--name=value' form.
                    SetInstancePropertyWhenValueFollowsEqualSign(args[argumentIndex], prop, instance, option);
                }
                else
                {
                    // The '--name value' form, or a bare switch.
                    SetInstancePropertyWhenValueIsSeparateArgument(args, argumentIndex, prop, instance, option);
                }
            }

            return instance;
        }

        /// <summary>
        /// Gets the index of the argument.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="option">The option.</param>
        /// <returns></returns>
        private static int GetArgumentIndex(IReadOnlyList<string> args, OptionAttribute option)
        {
            var argumentIndex = ATTRIBUTE_NOT_FOUND;
            // Starts at 1 because args[0] is the verb. The first argument that starts with the
            // option wins, and later repeats are ignored.
            for (var i = 1; i < args.Count(); i++)
            {
                if (!args[i].StartsWith("--" + option.Name))
                {
                    continue;
                }

                argumentIndex = i;
                break;
            }

            return argumentIndex;
        }

        /// <summary>
        /// Sets the instance property when value follows equal sign.
        /// </summary>
        /// <param name="fullArgument">The full argument.</param>
        /// <param name="property">The property.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="option">The option.</param>
        private static void SetInstancePropertyWhenValueFollowsEqualSign(string fullArgument, PropertyInfo property, object instance, OptionAttribute option)
        {
            // Splits at every '=', so only the text between the first and second '=' is used; for
            // example, "--filter=a=1" gives "a".
            var optionParts = fullArgument.Split(new[] { '=' });

            switch (optionParts.Length)
            {
                case 0:
                    throw new ArgumentException("Not valid format for argument " + option.Name);
                case 1:
                    SetDefaultValue(property, instance, option);
                    return;
            }

            // '--name=' with nothing after it counts as no value: the Default is used, or a
            // required option throws.
            if (string.IsNullOrEmpty(optionParts[1]))
            {
                SetDefaultValue(property, instance, option);
            }
            else
            {
                if (option.Separator != '\0')
                {
                    // It should have multiple values.
                    SetMultipleValues(property, instance, option, optionParts[1]);
                }
                else
                {
                    // Without a format provider the conversion follows the current culture, so
                    // decimal separators depend on the machine.
                    property.SetValue(instance, Convert.ChangeType(optionParts[1], property.PropertyType));
                }
            }
        }

        /// <summary>
        /// Sets the instance property when value is separate argument.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="argumentIndex">Index of the argument.</param>
        /// <param name="property">The property.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="option">The option.</param>
        private static void SetInstancePropertyWhenValueIsSeparateArgument(IReadOnlyList<string> args, int argumentIndex, PropertyInfo property, object instance, OptionAttribute option)
        {
            string nextArgument = null;
            if (args.Count() > argumentIndex + 1)
            {
                nextArgument = args[argumentIndex + 1];
            }

            // A missing next argument, or one containing '=' or starting with '--', means the
            // option has no value of its own. So a separate value can never contain '='.
            if (nextArgument == null || nextArgument.Contains("=") || nextArgument.StartsWith("--"))
            {
                if (property.PropertyType == typeof(bool))
                {
                    // A bare bool switch means true; "--force false" reaches the conversion below
                    // and gives false.
                    property.SetValue(instance, Convert.ChangeType(true, property.PropertyType));
                }
                else
                {
                    SetDefaultValue(property, instance, option);
                }

                return;
            }

            // List values are split only when the option declares a Separator.
            if (option.Separator != '\0')
            {
                // It should have multiple values.
                SetMultipleValues(property, instance, option, nextArgument);
            }
            else
            {
                property.SetValue(instance, Convert.ChangeType(nextArgument, property.PropertyType));
            }
        }

        /// <summary>
        /// Sets the default value.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="option">The option.</param>
        private static void SetDefaultValue(PropertyInfo property, object instance, OptionAttribute option)
        {
            // A Default takes precedence, so a required option that has a default never throws
            // here.
            if (option.Default != null)
            {
                property.SetValue(instance, Convert.ChangeType(option.Default, property.PropertyType));
                return;
            }

            if (option.Required)
            {
                throw new ArgumentException("Not specified value for required argument " + option.Name);
            }
        }

        /// <summary>
        /// Sets the multiple values.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="option">The option.</param>
        /// <param name="value">The value.</param>
        private static void SetMultipleValues(PropertyInfo property, object instance, OptionAttribute option, string value)
        {
            // Empty parts are kept. For example, separator ';' with "a;;b" gives three items, one
            // of them empty.
            var parts = value.Split(new[] { option.Separator });
            var type = property.PropertyType.GetGenericArguments().First();
            // The property must be generic with string as its first type argument, because the new
            // list is cast to List<string>.
            var list = (List<string>)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            foreach (var part in parts)
            {
                list.Add(part);
            }

            property.SetValue(instance, list, null);
        }

        /// <summary>
        /// Gets the version and copyright information.
        /// </summary>
        /// <returns></returns>
        private static string GetVersionAndCopyrightInfo()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return versionInfo.FileDescription + " " + versionInfo.ProductVersion + " " + versionInfo.LegalCopyright;
        }

        /// <summary>
        /// Checks the command line argument requirement for integrity checking alert.
        /// </summary>
        /// <returns></returns>
        public static bool GetIntegrityChectNotificationVisibility(string[] args, string signatureValue)
        {
            // Any missing or unreadable value gives false; errors are written to the console, not
            // thrown.
            var isNotificationRequired = false;
            if (signatureValue != null)
            {
                try
                {
                    var effectiveValue = string.Empty;
                    // The '=' form reads the value from signatureValue itself; otherwise it is the
                    // argument after the switch in args.
                    if (signatureValue.Contains('='))
                    {
                        // For example, "...=True" gives true. Convert.ToBoolean accepts only
                        // "true" or "false", in any case, so "1" throws and ends in false.
                        effectiveValue = signatureValue.Split('=')[1].Trim();
                    }
                    else
                    {
                        var valueIndex = Array.IndexOf(args, IGNORE_DIGITAL_SIGNATURE_CHECK_NOTIFICATION);
                        // A switch with no following argument throws here, and the result stays
                        // false.
                        effectiveValue = args[valueIndex + 1].Trim();
                    }
                    isNotificationRequired = Convert.ToBoolean(effectiveValue);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            return isNotificationRequired;
        }
    }
}
