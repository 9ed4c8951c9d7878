// Stand-in for the CommandLineParser 1.9 package, which no registry serves: it holds only what
// XamlSilverlightGenerator calls, parsing by reflection over the options object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine
{
    /// <summary>
    /// A string property filled from -shortName VALUE, --longName VALUE or --longName=VALUE.
    /// </summary>
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public char ShortName { get; }

        public string LongName { get; }

        public bool Required { get; set; }

        public string HelpText { get; set; }

        internal string Names => "-" + ShortName + "/--" + LongName;
    }

    public sealed class ParserStateAttribute : Attribute
    {
    }

    public sealed class HelpOptionAttribute : Attribute
    {
    }

    public interface IParserState
    {
        IList<string> Errors { get; }
    }

    public class ParserException : Exception
    {
    }

    public class Parser
    {
        public static readonly Parser Default = new Parser();

        /// <summary>
        /// Fills the options object from args; on --help or an error writes the help text to
        /// standard error and returns false.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            var properties = options.GetType().GetProperties();
            var errors = new List<string>();
            var help = args.Contains("--help");
            for (var i = 0; i < args.Length && !help; i++)
            {
                var name = args[i].Split('=')[0];
                var value = args[i].StartsWith("--") && args[i].Contains('=') ? args[i].Substring(name.Length + 1) : null;
                var property = properties.FirstOrDefault(p => Option(p) is OptionAttribute o && (name == "-" + o.ShortName || name == "--" + o.LongName));
                if (property == null)
                {
                    errors.Add(name + " unknown option.");
                }
                else if (value == null && (i + 1 == args.Length || args[i + 1].StartsWith("-")))
                {
                    errors.Add(Option(property).Names + " option is given without its value.");
                }
                else
                {
                    // Every value is set as a string, and each option needs a value in this stub,
                    // whereas the library converts values to the property's type and reads bool
                    // options as switches that take no value.
                    property.SetValue(options, value ?? args[++i]);
                }
            }
            errors.AddRange(properties.Where(p => !help && Option(p)?.Required == true && p.GetValue(options) == null)
                .Select(p => Option(p).Names + " required option is missing."));

            // This stub throws when the options object has no ParserState property, which the
            // library treats as optional.
            var stateProperty = properties.First(p => p.IsDefined(typeof(ParserStateAttribute)));
            var state = (IParserState)stateProperty.GetValue(options) ?? new ParserState();
            stateProperty.SetValue(options, state);
            errors.ForEach(state.Errors.Add);
            if (errors.Count == 0 && !help)
            {
                return true;
            }
            // First also throws here when no HelpOption method exists; without one, the library
            // writes no help.
            Console.Error.WriteLine(options.GetType().GetMethods().First(m => m.IsDefined(typeof(HelpOptionAttribute))).Invoke(options, null));
            return false;
        }

        private static OptionAttribute Option(PropertyInfo property)
        {
            return property.GetCustomAttribute<OptionAttribute>();
        }

        private class ParserState : IParserState
        {
            public IList<string> Errors { get; } = new List<string>();
        }
    }
}

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly StringBuilder text = new StringBuilder();

        /// <summary>
        /// Heading, then the lines onError adds when the last parse had errors, then the options.
        /// </summary>
        public static HelpText AutoBuild(object options, Action<HelpText> onError, bool verbsIndex)
        {
            var help = new HelpText();
            var program = Assembly.GetEntryAssembly().GetName();
            help.text.AppendLine(program.Name + " " + program.Version);
            if (State(options)?.Errors.Count > 0)
            {
                onError(help);
            }
            help.text.AppendLine();
            foreach (var option in options.GetType().GetProperties().Select(p => p.GetCustomAttribute<OptionAttribute>()).Where(o => o != null))
            {
                help.text.AppendLine("  -" + option.ShortName + ", --" + option.LongName + "\t" + (option.Required ? "Required. " : "") + option.HelpText);
            }
            help.text.AppendLine("  --help\tDisplay this help screen.");
            return help;
        }

        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            current.text.AppendLine("ERROR(S):");
            foreach (var error in State(options).Errors)
            {
                current.text.AppendLine("  " + error);
            }
        }

        public static implicit operator string(HelpText help)
        {
            return help.text.ToString();
        }

        private static IParserState State(object options)
        {
            return options.GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(ParserStateAttribute)))
                .Select(p => p.GetValue(options) as IParserState).FirstOrDefault();
        }
    }
}
