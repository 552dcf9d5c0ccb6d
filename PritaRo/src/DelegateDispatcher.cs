/*
 * Runs delegates one at a time, in the order they are queued, on a single background thread, so
 * callers of BeginInvoke return without waiting. BeginInvoke stores a delegate with its arguments
 * in a locked queue and signals an event. Run wakes on that signal, or after one second, and
 * empties the queue. Start must be called before any work is accepted. Terminate, Dispose and
 * application exit set the stop flag.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PritaRo
{
	/// <summary>
	/// Класс диспетчер делегатов. Использует механизм BeginInvoke, чтобы
	/// методы делегатов не блокировали внешний код.
	/// </summary>
	internal class DelegateDispatcher:IDisposable
	{
		protected Thread _thread;
		protected bool _suiside = false;
		private bool disposed = false;
		/// <summary>
		/// Shared with the worker thread; each Enqueue and Dequeue locks on it.
		/// </summary>
		protected Queue<DelegateDispatcherObject> _eventsQueue = new Queue<DelegateDispatcherObject>();
		/// <summary>
		/// Several Sets before the worker wakes count as one, which is enough because Run empties
		/// the whole queue.
		/// </summary>
		protected AutoResetEvent _queueNoBlank = new AutoResetEvent(false);

		public DelegateDispatcher()
		{
			_thread = new Thread(new ThreadStart(Run));
			Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
		}

		private void Application_ApplicationExit(object sender, EventArgs e)
		{
			Dispose(true);
		}
		
		~DelegateDispatcher()
		{
			Dispose(false);
		}

		protected class DelegateDispatcherObject
		{
			private Delegate _action;
			private object[] _actionParams;

			public DelegateDispatcherObject(Delegate action, object[] actionParams)
			{
				_action = action;
				_actionParams = actionParams;
			}

			public void Invoke()
			{
				try
				{
					// Exceptions are swallowed, so a failing delegate does not end the worker
					// loop.
					_action.DynamicInvoke(_actionParams);
				}
				catch
				{
				}
			}
		}

		protected void Run()
		{
			while (_suiside == false)
			{
				// The timeout lets the loop recheck the stop flag without a signal.
				_queueNoBlank.WaitOne(1000);
				// The flag is checked before each item, so items still queued after Terminate are
				// not run.
				while (_suiside == false &&
						_eventsQueue.Count > 0)
				{
					DelegateDispatcherObject eventToPerform = null;
					lock (_eventsQueue)
					{
						eventToPerform = _eventsQueue.Dequeue();
					}
					eventToPerform.Invoke();
				}
			}
		}

		public void Start()
		{
			_thread.Start();
		}

		public void Terminate()
		{
			_suiside = true;
			_queueNoBlank.Set();
			if (_thread.ThreadState == ThreadState.Unstarted)
				return;
			// Waits at most one second and does not interrupt a running delegate.
			_thread.Join(1000);
		}

		public void BeginInvoke(Delegate action, object[] actionParams)
		{
			// Calls made before Start are dropped without error.
			if (_thread.ThreadState == ThreadState.Unstarted)
				return;
			DelegateDispatcherObject obj = new DelegateDispatcherObject(action, actionParams);
			lock (_eventsQueue)
			{
				_eventsQueue.Enqueue(obj);
			}
			_queueNoBlank.Set();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// Освобождаем управляемые ресурсы -- managed code
					Terminate();
					Application.ApplicationExit -= new EventHandler(Application_ApplicationExit);
				}
				// Освобождаем неуправляемые ресурсы -- unmanaged code
				_suiside = true;
				disposed = true;
			}
		}
	}
}
