/*
 * Holds the option names that Program registers with the command-line parser and later uses as
 * keys to read each option's value.
 */
using AuxiliaryFunctions.CommandLineParser;

namespace SharePointUpload
{
    internal class SharePointArguments
    {
        public const string User = "User";
        public const string Password = "Password";
        public const string File = "File";
        public const string TargetFolder = "TargetFolder";
        public const string TargetFile = "TargetFile";
    }
}
