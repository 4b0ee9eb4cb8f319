// Stand-in for the In-game Debug Console's DebugLogConsole: a command registry and a one-line command parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace IngameDebugConsole
{
    public static class DebugLogConsole
    {
        private sealed class Command
        {
            public string Name;
            public string Description;
            public Type[] ParameterTypes;
            public Action<object[]> Invoke;

            public string Signature
            {
                get
                {
                    var builder = new StringBuilder(Name);
                    foreach (Type type in ParameterTypes)
                        builder.Append(" <").Append(TypeName(type)).Append('>');
                    return builder.ToString();
                }
            }
        }

        private static readonly Dictionary<string, List<Command>> s_Commands = new Dictionary<string, List<Command>>(StringComparer.OrdinalIgnoreCase);

        public static void AddCommand(string command, string description, Action method)
        {
            if (method != null)
                Add(command, description, Type.EmptyTypes, args => method());
        }

        public static void AddCommand<T1>(string command, string description, Action<T1> method)
        {
            if (method != null)
                Add(command, description, new[] { typeof(T1) }, args => method((T1)args[0]));
        }

        public static void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method)
        {
            if (method != null)
                Add(command, description, new[] { typeof(T1), typeof(T2) }, args => method((T1)args[0], (T2)args[1]));
        }

        public static void ExecuteCommand(string command)
        {
            if (command == null)
                return;

            List<string> tokens = Tokenize(command);
            if (tokens.Count == 0)
                return;

            string name = tokens[0];
            int argumentCount = tokens.Count - 1;

            if (!s_Commands.TryGetValue(name, out List<Command> overloads) || overloads.Count == 0)
            {
                // "help" is not registered as a command here and works only with no arguments,
                // while the real console registers help both with no arguments and with a command
                // name to describe.
                if (name.Equals("help", StringComparison.OrdinalIgnoreCase) && argumentCount == 0)
                    LogHelp();
                else
                    Debug.LogWarning($"Can't find command: {name}");
                return;
            }

            string parseError = null;
            bool arityMatched = false;

            foreach (Command candidate in overloads)
            {
                if (candidate.ParameterTypes.Length != argumentCount)
                    continue;

                arityMatched = true;
                var args = new object[argumentCount];
                bool parsed = true;

                for (int i = 0; i < argumentCount; i++)
                {
                    Type type = candidate.ParameterTypes[i];
                    if (!TryParseArgument(tokens[i + 1], type, out args[i]))
                    {
                        parseError ??= $"Couldn't parse argument {i + 1} ('{tokens[i + 1]}') as {TypeName(type)} for command: {candidate.Signature}";
                        parsed = false;
                        break;
                    }
                }

                if (!parsed)
                    continue;

                try
                {
                    candidate.Invoke(args);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Command '{candidate.Name}' failed: {e.GetType().Name}: {e.Message}");
                }
                return;
            }

            if (arityMatched)
            {
                Debug.LogWarning(parseError);
                return;
            }

            var usage = new StringBuilder();
            foreach (Command candidate in overloads)
                usage.Append(usage.Length > 0 ? "; " : string.Empty).Append(candidate.Signature);
            Debug.LogWarning($"Command '{overloads[0].Name}' doesn't take {argumentCount} argument(s). Usage: {usage}");
        }

        private static void Add(string command, string description, Type[] parameterTypes, Action<object[]> invoke)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                Debug.LogError("Command name can't be empty!");
                return;
            }

            string name = command.Trim();
            if (!s_Commands.TryGetValue(name, out List<Command> overloads))
                s_Commands[name] = overloads = new List<Command>();

            overloads.RemoveAll(c => SameParameters(c.ParameterTypes, parameterTypes));
            overloads.Add(new Command { Name = name, Description = description, ParameterTypes = parameterTypes, Invoke = invoke });
        }

        private static bool SameParameters(Type[] a, Type[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        private static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            int i = 0;

            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }

                char quote = line[i];
                if (quote == '"' || quote == '\'')
                {
                    int end = line.IndexOf(quote, i + 1);
                    if (end < 0)
                        end = line.Length;
                    tokens.Add(line.Substring(i + 1, end - i - 1));
                    i = end + 1;
                    continue;
                }

                int start = i;
                while (i < line.Length && !char.IsWhiteSpace(line[i]))
                    i++;
                tokens.Add(line.Substring(start, i - start));
            }

            return tokens;
        }

        private static bool TryParseArgument(string token, Type type, out object value)
        {
            value = null;
            CultureInfo invariant = CultureInfo.InvariantCulture;

            if (type == typeof(string))
            {
                value = token;
                return true;
            }

            if (type == typeof(bool))
            {
                if (token == "1" || token.Equals("true", StringComparison.OrdinalIgnoreCase))
                    value = true;
                else if (token == "0" || token.Equals("false", StringComparison.OrdinalIgnoreCase))
                    value = false;
                return value != null;
            }

            if (type == typeof(int))
            {
                if (!int.TryParse(token, NumberStyles.Integer, invariant, out int result))
                    return false;
                value = result;
                return true;
            }

            if (type == typeof(float))
            {
                if (!float.TryParse(token, NumberStyles.Float, invariant, out float result))
                    return false;
                value = result;
                return true;
            }

            if (type.IsEnum)
            {
                if (!Enum.TryParse(type, token, true, out object result) || !Enum.IsDefined(type, result))
                    return false;
                value = result;
                return true;
            }

            // Types not handled above go through Convert.ChangeType, so Vector3, Color and the
            // other Unity types the real console parses from its arguments fail here and yield the
            // parse warning.
            try
            {
                value = Convert.ChangeType(token, type, invariant);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        private static void LogHelp()
        {
            var builder = new StringBuilder("Commands:");
            foreach (List<Command> overloads in s_Commands.Values)
            {
                foreach (Command command in overloads)
                    builder.Append('\n').Append(command.Signature).Append(": ").Append(command.Description);
            }
            Debug.Log(builder.ToString());
        }

        private static string TypeName(Type type)
        {
            if (type == typeof(int))
                return "int";
            if (type == typeof(float))
                return "float";
            if (type == typeof(bool))
                return "bool";
            if (type == typeof(string))
                return "string";
            return type.Name;
        }
    }
}
