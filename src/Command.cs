/*
 * Matches a slash-prefixed line against one command word, splits the rest into
 * whitespace-separated tokens, parses each token into its declared type, then hands the array to
 * the stored delegate. The bool result reports success, while the out flag tells a caller trying
 * several commands whether this one claimed the input.
 */
using System;

namespace RPG
{
    public class Command
    {
        public string precursor; // NO SLASH
        /// <summary>
        /// One entry per expected token, in order; its length fixes how many tokens are read, and
        /// any text after the last one is ignored.
        /// </summary>
        public Type[] parameterTypes;
        public delegate void DoMethod(object[] parameters);
        public DoMethod doMethod;

        public Command(string precursor, Type[] parameterTypes, DoMethod doMethod)
        {
            this.precursor = precursor;
            this.parameterTypes = parameterTypes;
            this.doMethod = doMethod;
        }

        public bool RunCommand(string cmd, out bool cmdIsThisCommand)
        {
            if (cmd.Length > precursor.Length && cmd[0] == '/' && cmd.Substring(1, precursor.Length) == precursor)
            {
                cmdIsThisCommand = true;

                // Example: precursor "tp", cmd "/tp 3 4" and two int types give pos 3; the first
                // pass skips one space to read "3" at index 4, the second skips one more to read
                // "4" at index 6.
                int pos = precursor.Length + 1;
                object[] parameters = new object[this.parameterTypes.Length];
                for (int p = 0, i = 0; i < parameters.Length;)
                {
                    int advance = 0;
                    while (pos + p < cmd.Length && Char.IsWhiteSpace(cmd[pos+p]))
                        p++;

                    // Running out of text before every parameter is filled fails with
                    // cmdIsThisCommand already true.
                    if (pos + p >= cmd.Length)
                    {
                        Tools.ThrowError("command parameter missing at pos: " + (pos+p), pos+p);
                        return false;
                    }

                    while (pos + p + advance < cmd.Length && !Char.IsWhiteSpace(cmd[pos + p + advance]))
                        advance++;

                    if (!Tools.GenericTryParse(cmd.Substring(pos+p, advance), out parameters[i], parameterTypes[i]))
                    {
                        Tools.ThrowError("command parameter at pos: " + (pos+p) + " could not be parsed", pos+p, advance);
                        return false;
                    }

                    Convert.ChangeType(parameters[i], parameterTypes[i]);
                    p += advance;
                    i++;
                }

                // Exceptions from the delegate are swallowed and reported only as false.
                try
                {
                    doMethod(parameters);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                cmdIsThisCommand = false;
                return false;
            }
        }

        public bool RunCommand(string cmd)
        {
            bool throwawaybool;
            return RunCommand(cmd, out throwawaybool);
        }
    }
}
