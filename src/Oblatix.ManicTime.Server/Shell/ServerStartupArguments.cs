using System;
using System.Linq;

namespace Server.Shell
{
    /// <summary>
    /// The program's words: install, uninstall, start, stop, console, wait (case-insensitive).
    /// </summary>
    public class ServerStartupArguments
    {
        public bool Install { get; }
        public bool Uninstall { get; }
        public bool Start { get; }
        public bool Stop { get; }
        public bool ConsoleHost { get; }
        public bool Wait { get; }

        /// <summary>
        /// The words joined again, to pass them on.
        /// </summary>
        public string Arguments { get; }

        public ServerStartupArguments(string[] args)
        {
            Install = Has(args, "install");
            Uninstall = Has(args, "uninstall");
            Start = Has(args, "start");
            Stop = Has(args, "stop");
            ConsoleHost = Has(args, "console");
            Wait = Has(args, "wait");
            // Joined with single spaces and no quoting. None of the known words contain spaces, so
            // they pass on unchanged.
            Arguments = string.Join(" ", args);
        }

        private static bool Has(string[] args, string word)
        {
            // A word counts once however often it appears. Unknown words are ignored.
            return args.Any(a => string.Equals(a, word, StringComparison.OrdinalIgnoreCase));
        }
    }
}
