// Stand-in for CommandLineParser 1.9 (CommandLine.dll), which is not served in that version.
// Written from its callers in R3Avalanche (AvalancheStartupOptions.cs) and the launcher (LauncherApp.xaml.cs):
// options and value options set on the properties of an options object, errors kept in its parser state.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName) { ShortName = shortName; LongName = longName; }
        public char ShortName { get; private set; }
        public string LongName { get; private set; }
        public bool Required { get; set; }
        public object DefaultValue { get; set; }
        public string HelpText { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ValueOptionAttribute : Attribute
    {
        public ValueOptionAttribute(int index) { Index = index; }
        public int Index { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ParserStateAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : Attribute
    {
        public HelpOptionAttribute() : this("help") { }
        public HelpOptionAttribute(string longName) { LongName = longName; }
        public string LongName { get; private set; }
    }

    public interface IParserState
    {
        IList<ParsingError> Errors { get; }
    }

    public class ParserState : IParserState
    {
        private readonly List<ParsingError> errors = new List<ParsingError>();
        public IList<ParsingError> Errors { get { return errors; } }
    }

    public class ParsingError
    {
        public ParsingError(string option, string message) { Option = option; Message = message; }
        public string Option { get; private set; }
        public string Message { get; private set; }
        public override string ToString() { return Option + ": " + Message; }
    }

    public class Parser
    {
        public static readonly Parser Default = new Parser();

        public bool ParseArguments(string[] args, object options)
        {
            var state = new ParserState();
            var properties = options.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var named = properties.Select(p => new { Property = p, Option = p.GetCustomAttribute<OptionAttribute>() })
                                  .Where(x => x.Option != null).ToList();
            var values = properties.Select(p => new { Property = p, Value = p.GetCustomAttribute<ValueOptionAttribute>() })
                                   .Where(x => x.Value != null).OrderBy(x => x.Value.Index).ToList();
            var help = options.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null);
            foreach (var option in named.Where(x => x.Option.DefaultValue != null))
                option.Property.SetValue(options, Convert(option.Option.DefaultValue.ToString(), option.Property.PropertyType));

            var seen = new HashSet<PropertyInfo>();
            var freeValues = 0;
            var helpAsked = false;
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                string name = null, inlineValue = null;
                bool isLong = arg.StartsWith("--") && arg.Length > 2, isShort = !isLong && arg.StartsWith("-") && arg.Length > 1;
                if (!isLong && !isShort)
                {
                    if (freeValues < values.Count)
                        values[freeValues].Property.SetValue(options, Convert(Unquote(arg), values[freeValues].Property.PropertyType));
                    freeValues++;
                    continue;
                }
                if (isLong)
                {
                    name = arg.Substring(2);
                    var equals = name.IndexOf('=');
                    if (equals >= 0) { inlineValue = name.Substring(equals + 1); name = name.Substring(0, equals); }
                }
                else
                {
                    // Only the first letter after a single dash is taken as the name and the rest
                    // becomes its value. So "-ab" sets option a to "b" (a bool then fails to
                    // convert), whereas the real parser reads grouped short switches as several
                    // flags.
                    name = arg.Substring(1, 1);
                    if (arg.Length > 2) inlineValue = arg.Substring(2).TrimStart('=');
                }
                // The stub only notes the help request and makes ParseArguments return false. The
                // real parser also calls the method marked with HelpOption and writes its text to
                // the parser's help writer.
                if (help != null && isLong && name == help.GetCustomAttribute<HelpOptionAttribute>().LongName) { helpAsked = true; continue; }
                var match = named.FirstOrDefault(x => isLong ? x.Option.LongName == name : x.Option.ShortName.ToString() == name);
                if (match == null) { state.Errors.Add(new ParsingError(arg, "unknown option")); continue; }
                var type = match.Property.PropertyType;
                string text;
                if (inlineValue != null) text = inlineValue;
                else if (type == typeof(bool)) text = "true";
                else if (i + 1 < args.Length) text = args[++i];
                else { state.Errors.Add(new ParsingError(arg, "a value is required")); continue; }
                try
                {
                    match.Property.SetValue(options, Convert(Unquote(text), type));
                    seen.Add(match.Property);
                }
                catch (Exception)
                {
                    state.Errors.Add(new ParsingError(arg, "the value '" + text + "' is not of the right format"));
                }
            }
            foreach (var option in named.Where(x => x.Option.Required && !seen.Contains(x.Property)))
                state.Errors.Add(new ParsingError("--" + option.Option.LongName, "is required"));

            var stateProperty = properties.FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null);
            if (stateProperty != null) stateProperty.SetValue(options, state);
            return state.Errors.Count == 0 && !helpAsked;
        }

        private static string Unquote(string text)
        {
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string)) return text;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            return TypeDescriptor.GetConverter(underlying).ConvertFromInvariantString(text);
        }
    }
}

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly List<string> lines = new List<string>();

        public void AddPreOptionsLine(string line) { lines.Add(line); }

        public static HelpText AutoBuild(object options, Action<HelpText> onError)
        {
            var help = new HelpText();
            if (onError != null) onError(help);
            help.lines.Add("Usage: " + Assembly.GetEntryAssembly()?.GetName().Name + " [file] [options]");
            foreach (var property in options.GetType().GetProperties())
            {
                var option = property.GetCustomAttribute<OptionAttribute>();
                if (option != null)
                    help.lines.Add(string.Format("  -{0}, --{1,-20} {2}{3}", option.ShortName, option.LongName, option.Required ? "Required. " : "", option.HelpText));
            }
            help.lines.Add("  --help                    Display this help screen.");
            return help;
        }

        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            var stateProperty = options.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null);
            var state = stateProperty == null ? null : stateProperty.GetValue(options) as IParserState;
            if (state == null || state.Errors.Count == 0) return;
            current.AddPreOptionsLine("ERROR(S):");
            foreach (var error in state.Errors)
                current.AddPreOptionsLine("  " + error);
        }

        public override string ToString() { return string.Join(Environment.NewLine, lines); }

        public static implicit operator string(HelpText help) { return help.ToString(); }
    }
}
