/*
 * Holds command-line argument sets in a locked first-in, first-out queue and runs callbacks on the
 * SynchronizationContext that was current when the instance was created. QueueCommand and
 * GetCommand both lock _syncRoot, so producers and consumers may be on different threads. Post
 * wraps each callback so that an exception it throws is logged as a warning instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using ValteNor.Infrastructure;
using CommApiInterop;

namespace ValteNor.Remoting
{
    internal class CommandLineContext : ICommandLineContext
    {
        private System.Threading.SynchronizationContext SynchronizationContext
        {
            get;
            set;
        }

        private Queue<string[]> _commands = new Queue<string[]>();
        private object _syncRoot = new object();

        public CommandLineContext()
        {
            this.SynchronizationContext = SynchronizationContext.Current;
        }

        public void QueueCommand(string[] args)
        {
            lock (this._syncRoot)
            {
                this._commands.Enqueue(args);
            }
        }

        /// <summary>
        /// On an empty queue, Queue.Dequeue throws InvalidOperationException, and the lock is
        /// released as the exception leaves.
        /// </summary>
        public string[] GetCommand()
        {
            string[] args;
            lock (this._syncRoot)
            {
                args = this._commands.Dequeue();
            }

            return args;
        }

        /// <summary>
        /// Only the exception message is logged; the callback's work stops at the point of failure.
        /// </summary>
        public void Post(Action<Object> callback, Object state)
        {
            this.SynchronizationContext.PostAndExecuteSecure(
                obj =>
                {
                    try
                    {
                        callback(obj);
                    }
                    catch (Exception ex)
                    {
                        Logging.Warn("Error happened in CommandLineContext.Post with {0}.", ex.Message);
                    }
                },
                state);
        }
    }
}
