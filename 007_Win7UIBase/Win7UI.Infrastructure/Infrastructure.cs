/*
 * Shared plumbing for the views: a string-payload event type, a helper that runs work on the
 * thread pool and logs a failure instead of letting it escape, a dispatcher extension that drops
 * work once shutdown has begun, and a trace logger that the pool helper reports through.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Win7UI.Infrastructure
{
    /// <summary>
    /// The views' string channel: "onConnecting", "endConnecting", "LeConnected",
    /// "LeDisconnected" and "onBrowse".
    /// </summary>
    public class ViewRequestedEvent : CompositePresentationEvent<string>
    {
    }

    public delegate void AsyncAction(object state);

    public static class AsyncWorker
    {
        /// <summary>Runs the action on a pool thread; an exception it throws is logged.</summary>
        public static void QueueAsyncWorker(AsyncAction action, object state)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    // An exception left unhandled on a pool thread would end the process, so it is
                    // caught and logged here and the caller never learns of it.
                    action(s);
                }
                catch (Exception e)
                {
                    Logging.Error("Background work failed: {0}", e);
                }
            }, state);
        }
    }

    public static class DispatcherExtension
    {
        /// <summary>Queues the work on the dispatcher unless it is shutting down.</summary>
        public static DispatcherOperation BeginInvokeWithSecure(this Dispatcher dispatcher, DispatcherPriority priority, Delegate method)
        {
            // A null dispatcher is accepted as well, and the result is then null, so callers must
            // not assume they get an operation back.
            if (dispatcher == null || dispatcher.HasShutdownStarted)
                return null;
            return dispatcher.BeginInvoke(method, priority);
        }
    }

    public static class Logging
    {
        public static void Info(string format, params object[] args) { Write("INFO", format, args); }
        public static void Warn(string format, params object[] args) { Write("WARN", format, args); }
        public static void Error(string format, params object[] args) { Write("ERROR", format, args); }

        private static void Write(string level, string format, object[] args)
        {
            // With no arguments the format is written as it is, so a message with stray braces
            // does not throw FormatException. The timestamp carries no date.
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + " " + (args == null || args.Length == 0 ? format : string.Format(format, args)));
        }
    }
}
