using System;
using System.Globalization;

namespace Solrovia.Diagnostics
{
    /// <summary>
    /// A named logger writing one line a record to standard error.
    /// </summary>
    public sealed class SolroviaLogger
    {
        private readonly string name;

        private SolroviaLogger(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets a logger named after the given type.
        /// </summary>
        public static SolroviaLogger GetLogger(Type type)
        {
            return new SolroviaLogger(type.FullName);
        }

        /// <summary>
        /// Logs an error with the exception's message.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            this.Write("ERROR", message + " " + exception?.Message);
        }

        /// <summary>
        /// Logs a warning built from a format string.
        /// </summary>
        public void WarnFormat(string format, params object[] args)
        {
            this.Write("WARN", string.Format(CultureInfo.InvariantCulture, format, args));
        }

        private void Write(string level, string text)
        {
            Console.Error.WriteLine("{0} {1}: {2}", level, this.name, text);
        }
    }
}
