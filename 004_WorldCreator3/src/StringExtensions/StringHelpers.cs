/*
 * String helpers for hashing, counting one character, splitting on '\n', word-wrapping and
 * brace-based indenting. Break and Indent both split their input with SplitLines and rejoin it
 * with Environment.NewLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StringExtensions
{
    internal static class StringHelpers
    {
        /// <summary>
        /// Two streams, each doing hash = hash * 33 ^ char, run over the even and the odd positions
        /// until the end or a '\0', and are then combined; overflow wraps.
        /// </summary>
        public static int ComputeHash(this String s)
        {
            int hash1 = 5381;
            int hash2 = hash1;

            for (int i = 0; i < s.Length && s[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ s[i];

                if (i == s.Length - 1 || s[i + 1] == '\0')
                    break;

                hash2 = ((hash2 << 5) + hash2) ^ s[i + 1];
            }

            return hash1 + (hash2 * 1566083941);
        }

        public static int CountChar(this string s, char c)
        {
            if (string.IsNullOrEmpty(s))
				return 0;

            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == c)
                    depth++;
            }
            return depth;
        }

        /// <summary>
        /// '\r' stays on each line, and the tail after the last '\n' is always yielded, so "a\n"
        /// gives "a" and "".
        /// </summary>
        public static IEnumerable<string> SplitLines(this string s)
        {
			if (string.IsNullOrEmpty(s))
				yield break;

			int j = 0;
            for (int x; (x = s.IndexOf('\n', j)) >= 0; j = x + 1)
            {
                yield return s.Substring(j, x - j);
            }

            if (Math.Max(j - 1, 0) < s.Length)
                yield return s.Substring(j);
        }

		public static string Break(this string s, int breakChars = 0)
		{
			if (breakChars <= 0)
				return s;

			var res = "";

			var splits = s.SplitLines().ToArray();
			for (int i = 0; i < splits.Length; i++)
			{
				var m = splits[i];
				var targetInd = breakChars;
				var lastInd = 0;
				while (targetInd < m.Length)
				{
					// Looks back from targetInd over breakChars positions for a space and cuts at
					// targetInd if there is none; with 8, "hello world foo" is cut at spaces 5 and
					// 11 into "hello", "world", "foo".
					var actualInd = m.LastIndexOf(' ', targetInd, breakChars);
					if (actualInd < 0)
						actualInd = targetInd;

					res += m.Substring(lastInd, actualInd - lastInd).TrimStart();
					res += Environment.NewLine;
					lastInd = actualInd;

					targetInd = lastInd + breakChars;
				}

				res += m.Substring(lastInd).TrimStart();
				if (i < splits.Length - 1)
					res += Environment.NewLine;
			}


			return res;
		}

        public static string InsertSeparatorBeforeUpper(this string s)
        {
			if (s == null)
				return null;

            for(int i=1; i<s.Length; i++)
            {
                var c = s[i];

                if(char.IsUpper(c))
                {
                    // i++ steps over the inserted space; index 0 is never split, so "FooBar"
                    // becomes "Foo Bar".
                    s = s.Insert(i++, " ");
                }
            }

            return s;
		}

		public static string Indent(this string s, int targetSpaces)
		{
			var res = "";

			var depth = 0;
			foreach (var line in s.SplitLines())
			{
				var n = line.Trim();
				// '}' counts apply before the line is written, so closing lines are outdented; a
				// net excess of '}' makes depth negative, and the string constructor then throws.
				depth -= n.CountChar('}');
				res += new string(' ', depth * targetSpaces) + n + Environment.NewLine;
				depth += n.CountChar('{');
			}

			return res;
		}
	}
}
