/*
 * Debug-only console logging at three severities: Info, Warn and Error. Every method carries
 * Conditional("DEBUG"), so when the DEBUG symbol is not defined the compiler removes each call
 * site, including the evaluation of its arguments. The private Log overloads build the text with
 * String.Format and write one line made of the local time, the category and the message.
 */
using System;
using System.Diagnostics;

namespace CommApiInterop
{
    static class Logging
    {
        /// <summary>
        /// Severity name printed in the second slot of each Log line; for example, the Warn
        /// category appears as "Warn" right after the timestamp.
        /// </summary>
        public enum Category
        {
            Info,
            Warn,
            Error
        }

        [Conditional("DEBUG")]
        public static void Error(string format, params object[] args)
        {
        }

        /// <summary>
        /// When a call has one to three arguments after the format, the compiler picks these
        /// fixed-arity overloads over the params overload, so such calls need no argument array.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Error(string message)
        {
        }

        [Conditional("DEBUG")]
        public static void Error(string format, object arg0)
        {
        }

        [Conditional("DEBUG")]
        public static void Error(string format, object arg0, object arg1)
        {
        }

        [Conditional("DEBUG")]
        public static void Error(string format, object arg0, object arg1, object arg2)
        {
        }

        [Conditional("DEBUG")]
        public static void Info(string format, params object[] args)
        {
        }

        [Conditional("DEBUG")]
        public static void Info(string message)
        {
        }

        [Conditional("DEBUG")]
        public static void Info(string format, object arg0)
        {
        }

        [Conditional("DEBUG")]
        public static void Info(string format, object arg0, object arg1)
        {
        }

        [Conditional("DEBUG")]
        public static void Info(string format, object arg0, object arg1, object arg2)
        {
        }


        [Conditional("DEBUG")]
        public static void Warn(string format, params object[] args)
        {
        }

        [Conditional("DEBUG")]
        public static void Warn(string message)
        {
        }

        [Conditional("DEBUG")]
        public static void Warn(string format, object arg0)
        {
        }

        [Conditional("DEBUG")]
        public static void Warn(string format, object arg0, object arg1)
        {
        }

        [Conditional("DEBUG")]
        public static void Warn(string format, object arg0, object arg1, object arg2)
        {
        }
        

        [Conditional("DEBUG")]
        static void Log(Category category, string format, params object[] args)
        {
            // String.Format throws FormatException when the format names an index with no
            // argument, e.g. "{1}" with a single argument, so a bad format fails here instead of
            // printing.
            string message = String.Format(format, args);
            Console.WriteLine("[{0}] {1}: {2}", DateTime.Now, category, message);
        }

        [Conditional("DEBUG")]
        static void Log(Category category, string message)
        {
            // The message goes in as an argument, not as the format, so any braces inside it are
            // printed literally.
            Console.WriteLine("[{0}] {1}: {2}", DateTime.Now, category, message);
        }

        [Conditional("DEBUG")]
        static void Log(Category category, string format, object arg0)
        {
            string message = String.Format(format, arg0);
            Console.WriteLine("[{0}] {1}: {2}", DateTime.Now, category, message);
        }

        [Conditional("DEBUG")]
        static void Log(Category category, string format, object arg0, object arg1)
        {
            string message = String.Format(format, arg0, arg1);
            Console.WriteLine("[{0}] {1}: {2}", DateTime.Now, category, message);
        }

        [Conditional("DEBUG")]
        static void Log(Category category, string format, object arg0, object arg1, object arg2)
        {
            string message = String.Format(format, arg0, arg1, arg2);
            Console.WriteLine("[{0}] {1}: {2}", DateTime.Now, category, message);
        }
    }
}
