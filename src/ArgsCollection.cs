/*
 * Keeps a private array copied from the input and sends every lookup and removal through the one
 * matching rule in Matches. Each change builds a fresh array through LINQ, so an instance held by
 * one caller never shifts under another.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVOVEX.CSP.Setup
{
    /// <summary>
    /// The words of the command line. Words compare without case, as Windows command lines do,
    /// and every change gives a new collection.
    /// </summary>
    public class ArgsCollection
    {
        private readonly string[] _args;

        public ArgsCollection(IEnumerable<string> args)
        {
            // ToArray takes a snapshot, so later changes to the source sequence don't reach this
            // collection.
            _args = args.ToArray();
        }

        public int Count => _args.Length;

        public string this[int index] => _args[index];

        public bool HasOption(string option) => _args.Any(a => Matches(a, option));

        /// <summary>
        /// Removes every match, not only the first; for example {"-a", "X", "-A"} without "-a"
        /// gives {"X"}.
        /// </summary>
        public ArgsCollection SkipOption(string option) => new ArgsCollection(_args.Where(a => !Matches(a, option)));

        /// <summary>
        /// Returns false on an empty collection instead of throwing.
        /// </summary>
        public bool FirstIs(string word) => Count > 0 && Matches(_args[0], word);

        public ArgsCollection SkipFirst() => new ArgsCollection(_args.Skip(1));

        public ArgsCollection AddOption(string option) => new ArgsCollection(_args.Concat(new[] { option }));

        public ArgsCollection PrependOption(string option) => new ArgsCollection(new[] { option }.Concat(_args));

        /// <summary>
        /// Hands out a new array, so a caller writing into it can't change this collection.
        /// </summary>
        public static implicit operator string[](ArgsCollection args) => args._args.ToArray();

        private static bool Matches(string word, string option) => string.Equals(word, option, StringComparison.OrdinalIgnoreCase);
    }
}
