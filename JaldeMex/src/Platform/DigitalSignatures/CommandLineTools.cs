/*
 * Reads the signature verification warning level from a command line argument made of the prefix,
 * the name, "=" and a value. It falls back to DefaultWarningLevel when that argument is absent or
 * its value does not parse.
 */
using JaldeMex.Platform.DigitalSignatures.Common;
using System;
using System.Linq;

namespace JaldeMex.Platform.DigitalSignatures
{
    public class CommandLineTools
    {
        private readonly string[] args;

        public CommandLineTools()
            : this(Environment.GetCommandLineArgs())
        {
            ArgumentPrefix = "--";
            SignatureWarningLevelArgName = nameof(SignatureVerificationWarningLevel);
            DefaultWarningLevel = SignatureVerificationWarningLevel.Error;
        }

        public CommandLineTools(string[] args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            this.args = args;
            ArgumentPrefix = "--";
            SignatureWarningLevelArgName = nameof(SignatureVerificationWarningLevel);
            DefaultWarningLevel = SignatureVerificationWarningLevel.Error;
        }

        public string ArgumentPrefix { get; set; }

        public string SignatureWarningLevelArgName { get; set; }

        public SignatureVerificationWarningLevel DefaultWarningLevel { get; set; }

        public SignatureVerificationWarningLevel GetSignatureVerificationWarningLevel()
        {
            // With the defaults, "--signatureverificationwarninglevel=error" matches because both
            // the name and the value are compared case-insensitively. Only the first matching
            // argument is used, and its value is everything after the first "=".
            string arg = args.FirstOrDefault(l =>
                l.StartsWith(ArgumentPrefix + SignatureWarningLevelArgName + "=", StringComparison.InvariantCultureIgnoreCase));
            SignatureVerificationWarningLevel result;
            if (arg != null)
                if (Enum.TryParse(arg.Substring(arg.IndexOf('=') + 1), true, out result))
                    return result;
            return DefaultWarningLevel;
        }
    }
}
