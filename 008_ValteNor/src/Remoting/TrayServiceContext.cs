/*
 * Keeps a lock-guarded first-in, first-out queue of tray requests and passes callbacks to the
 * synchronization context captured when the object was constructed.
 */
using ValteNor.Infrastructure;
using CommApiInterop;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ValteNor.Remoting
{
	internal class TrayServiceContext : ITrayServiceContext
	{
		#region Fields (2)

		private object _syncRoot = new object();
		private Queue<TrayRequest> _requests = new Queue<TrayRequest>();

		#endregion Fields

		#region Constructors (1)

		public TrayServiceContext()
		{
			// Post hands callbacks to this context, the one current on the thread that constructs
			// the object.
			SynchronizationContext = SynchronizationContext.Current;
		}

		#endregion Constructors

		#region Properties (1)

		private SynchronizationContext SynchronizationContext
		{
			get;
			set;
		}

		#endregion Properties

		#region Methods (3)

		// Public Methods (3) 

		public void QueueRequest(TrayRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			lock (_syncRoot)
			{
				_requests.Enqueue(request);
			}
		}

		public TrayRequest GetRequest()
		{
			TrayRequest request;
			lock (_syncRoot)
			{
				// Queue.Dequeue throws InvalidOperationException when the queue is empty, so each
				// call needs an earlier QueueRequest.
				request = _requests.Dequeue();
			}
			return request;
		}

		public void Post(Action<object> callback, object state)
		{
			SynchronizationContext.PostAndExecuteSecure(delegate(object obj)
				{
					// Exceptions thrown by the callback are logged and not passed on.
					try
					{
						callback.Invoke(obj);
					}
					catch (Exception ex)
					{
						Logging.Warn("Error happened in TrayServiceContext.Post with {0}.", ex.Message);
					}
				}, state);
		}

		#endregion Methods
	}
}
