/*
 * Describes one command-line option: its aliases, the action to run, and how it prints in help
 * text. The constructor derives aliases from a long option name and checks the short form against
 * the aliases of every command already in CommandLineProcessor.Commands. The order in which
 * commands are created therefore decides which one gets a lowercase or an uppercase short letter.
 * Test matches an input token by its part before ":" or "=", GetArgument extracts the value after
 * the separator, and Run hands a value to the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace DNA.Utils {
    public class CommandLineArgument {
        /// <summary>
        /// Separators between an option and its value, so "-f:x" and "--file=x" both split into a
        /// name and a value.
        /// </summary>
        private string[] delimiters = new string[] { ":", "=" };

        public string description = "";
        public List<string> aliases = new List<string>();
        public bool showInHelp = true;
        public Action<object> action = null;
        public override string ToString() {
            if (showInHelp) {
                List<string> str = new List<string>();
                // The first alias heads the help line beside the description; the remaining
                // aliases follow on their own indented lines.
                str.Add($"\n\t{aliases.FirstOrDefault()},\t\t{description}\n");
                for (int i = 1; i < aliases.Count; i++) {
                    str.Add($"\t{aliases[i]}\n");
                }
                return String.Join("", str);
            } else
                return "";
        }

        public CommandLineArgument(string longLinuxArgument, Action<Object> action, bool showLong = true, bool generateShort = true, bool generateWindows = false) {
            this.action = action;
            if (generateShort) {
                // For "--verbose" the short candidate is "-v"; if "-v" is taken it tries "-V", and
                // if that is taken too, no short alias is added. A name that is empty after the
                // dashes are trimmed throws here.
                string trunc = longLinuxArgument.TrimStart('-').Substring(0, 1);
                var takenAliases = CommandLineProcessor.Commands.SelectMany(o => o.aliases);
                if (takenAliases.Contains($"-{trunc}")) {
                    trunc = trunc.ToUpper();
                    if (!takenAliases.Contains($"-{trunc}")) {
                        aliases.Add($"-{trunc}");
                    }
                } else {
                    aliases.Add($"-{trunc}");
                }
            }
            if (showLong) {
                aliases.Add(longLinuxArgument);
            }
            if (generateWindows) {
                aliases.Add($"/{longLinuxArgument.TrimStart('-')}");
            }
        }

        public bool Test(string input) {
            // Only the text before the first ":" or "=" is compared, and the match is exact, so
            // "--file=a.txt" matches the alias "--file" but "--File=a.txt" does not.
            if (aliases.Contains(input.Split(delimiters, StringSplitOptions.None).FirstOrDefault())) {
                return true;
            }
            return false;
        }

        public string GetArgument(string input) {
            // Takes the first alias, in list order, that prefixes the input; with alias "--file",
            // the remainder of "--file=a.txt" is "=a.txt", which starts with "=", so the result is
            // "a.txt".
            string arg = aliases.Where(o => input.StartsWith(o)).FirstOrDefault();
            if (arg != null) {
                string truncated = input.Substring(arg.Length);
                string split = delimiters.Where(o => truncated.StartsWith(o)).FirstOrDefault();
                if (!string.IsNullOrEmpty(split))
                    return truncated.Substring(split.Length);
            }
            // Fallback when no alias prefixes the input or no separator follows it: returns the
            // text between the first and second separators, or null when the input has no
            // separator.
            return input.Split(delimiters, StringSplitOptions.None).Skip(1).FirstOrDefault();

        }

        public void Run(string argument) {
            action(argument);
        }
    }
}
