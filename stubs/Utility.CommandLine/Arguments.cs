// Stand-in for the third-party Utility.CommandLine library, which no registry serves: only what
// UpdateTask calls. Populate() fills the calling type's static properties that carry an
// [Argument] from the process's command line ("-p value", "--process value", "-p=value");
// a value in single or double quotes may hold spaces, and its enclosing quotes are dropped.
namespace Utility.CommandLine
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    [AttributeUsage(AttributeTargets.Property)]
    public class ArgumentAttribute : Attribute
    {
        public ArgumentAttribute(char shortName, string longName, string helpText = null)
        {
            ShortName = shortName;
            LongName = longName;
            HelpText = helpText;
        }

        public char ShortName { get; }

        public string LongName { get; }

        public string HelpText { get; }
    }

    public static class Arguments
    {
        public static void Populate()
        {
            Type caller = new StackFrame(1).GetMethod().DeclaringType;
            // Tokens are split at white space outside quotes; the quotes stay on the token.
            var tokens = Regex.Matches(Environment.CommandLine, @"(?:'[^']*'|""[^""]*""|\S)+");
            Populate(caller, tokens.Cast<Match>().Skip(1).Select(m => m.Value).ToArray());
        }

        private static void Populate(Type type, string[] args)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var properties = type.GetProperties(flags)
                                 .Select(p => new { Property = p, Argument = p.GetCustomAttribute<ArgumentAttribute>() })
                                 .Where(p => p.Argument != null)
                                 .ToList();
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i], value = null;
                if (!name.StartsWith("-"))
                    continue;
                int eq = name.IndexOf('=');
                if (eq > 0)
                {
                    value = name.Substring(eq + 1);
                    name = name.Substring(0, eq);
                }
                var target = name.StartsWith("--")
                                 ? properties.FirstOrDefault(p => p.Argument.LongName == name.Substring(2))
                                 : properties.FirstOrDefault(p => name.Length == 2 && p.Argument.ShortName == name[1]);
                if (target == null)
                    continue;
                if (value == null && i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                    value = args[++i];
                if (value == null && target.Property.PropertyType == typeof(bool))
                    value = "true";
                target.Property.SetValue(null, Convert.ChangeType(Unquote(value), target.Property.PropertyType));
            }
        }

        private static string Unquote(string value)
        {
            if (value != null && value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            return value;
        }
    }
}
