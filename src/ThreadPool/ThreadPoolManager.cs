/*
 * Runs queued jobs on a pool of polling worker threads. Jobs wait in three FIFO queues by
 * priority, and each worker takes from the highest non-empty queue, runs the job, then sleeps 50
 * ms. A manager thread checks every 100 ms whether to add a worker or retire one, and a one-shot
 * flag retires one worker at a time. The lock, busy count and thread index are static, so every
 * instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager.ThreadPool
{
	/// <summary>
	/// Pool of worker threads that runs queued jobs by priority.
	/// </summary>
	public class ThreadPoolManager : IThreadPool
	{
		/// <summary>
		/// Holds a work item together with its completion and exception handlers; either handler
		/// may be null.
		/// </summary>
		private class JobDescriptor
		{
			private IThreadPoolWorkerItem _item;
			private ThreadCompleteDelegate _completionHandler;
			private ThreadExceptionDelegate _exceptionHandler;

			public JobDescriptor(IThreadPoolWorkerItem item, 
				                 ThreadCompleteDelegate completionHandler, 
								 ThreadExceptionDelegate exceptionHandler)
			{
				_item = item;
				_completionHandler = completionHandler;
				_exceptionHandler = exceptionHandler;
			}

			public IThreadPoolWorkerItem Item
			{
				get
				{
					return _item;
				}
			}

			public ThreadCompleteDelegate CompletionHandler
			{
				get
				{
					return _completionHandler;
				}
			}

			public ThreadExceptionDelegate ExceptionHandler
			{
				get
				{
					return _exceptionHandler;
				}
			}
		}

		private static object _staticLock = new object();
		private static int _busyThreadCount = 0;
		private static int _threadIdx = 0;

		private Queue<JobDescriptor> _highPrioJobs = new Queue<JobDescriptor>();
        private Queue<JobDescriptor> _medPrioJobs  = new Queue<JobDescriptor>();
        private Queue<JobDescriptor> _lowPrioJobs  = new Queue<JobDescriptor>();
		/// <summary>
		/// Counts workers that have started and not yet left WorkerThread: it rises in
		/// StartWorkerThread and falls in the worker's finally block.
		/// </summary>
		private int   _currPoolSize  = 0;
		private List<Thread> _pooledThreads = new List<Thread>();

		private bool  _running       = true;
		private bool  _paused        = false;
		private Thread _poolManagerThread = null;

		/// <summary>
		/// One-shot signal: the first worker that sees it clears it and exits, so each setting
		/// retires exactly one thread.
		/// </summary>
		private bool  _threadMustDie = false;
		private int   _minPoolSize   = 2;
		private int   _maxPoolSize   = 5;

		private int   _lastIdle;
		/// <summary>
		/// Environment.TickCount times in milliseconds. Adding a worker also sets
		/// _lastKilledThread, so no worker is retired within 20 s of the pool growing.
		/// </summary>
		private int   _lastNewThread;
		private int   _lastKilledThread;

		public ThreadPoolManager() : this(2, 5)
		{
		}

		public ThreadPoolManager(int minPoolSize, int maxPoolSize)
		{
			_minPoolSize = minPoolSize;
			_maxPoolSize = maxPoolSize;

			// Nothing checks that min is at most max, and the manager never shrinks below min.
			for (int i = 0; i < minPoolSize; ++i)
			{
				StartWorkerThread();
			}
            lock (_staticLock)
            {
				_lastIdle = Environment.TickCount;
			}

			// The manager thread is not a background thread, so it keeps the process alive until
			// Shutdown sets _running to false.
			_poolManagerThread = new Thread(new ThreadStart(PoolManagerThread));
			_poolManagerThread.Name = "PoolManager";
			_poolManagerThread.Priority = ThreadPriority.AboveNormal;
			_poolManagerThread.Start();
		}

		/// <summary>
		/// Workers finish their current job, then loop in their 50 ms sleep until Resume; the
		/// manager does not resize the pool while paused.
		/// </summary>
		public void Pause()
		{
			_paused = true;
		}

		public void Resume()
		{
			_paused = false;
		}

		/// <summary>
		/// Clears _running so that workers return after their next sleep, then waits for each
		/// worker in list order.
		/// </summary>
		public void Shutdown()
		{
			_running = false;
			_paused  = false;
			_threadMustDie = true;

			int poolSize = 0;
			Thread worker = null;

            lock (_staticLock)
            {
				poolSize = _pooledThreads.Count;
				if (poolSize > 0)
				{
					worker = _pooledThreads[0];
				}
			}
			
			while (poolSize > 0)
			{
				// Waits up to 5 s; a worker that has not exited by then is removed from the list
				// and aborted.
				if (!worker.Join(5000))
				{
                    lock (_staticLock)
                    {
						if (_pooledThreads.Contains(worker))
						{
							_pooledThreads.Remove(worker);
						}
					}

					worker.Abort();
				}
				
				lock (_staticLock)
				{
					// The worker waited for leaves the list, and the next one is waited for in the
					// next round. _threadMustDie is set again on every round because the worker
					// that exits clears it.
					_pooledThreads.Remove(worker);
					poolSize = _pooledThreads.Count;
					if (poolSize > 0)
					{
						worker = _pooledThreads[0];
					}

					_threadMustDie = true;
				}
			}
		}

		private void StartWorkerThread()
		{
			Thread worker = new Thread(new ThreadStart(WorkerThread));
			worker.Priority = ThreadPriority.BelowNormal;
			Interlocked.Increment(ref _currPoolSize);
            Interlocked.Increment(ref _threadIdx);
			worker.Name = "PooledWorkerThread " + _threadIdx.ToString();
			worker.IsBackground = true;

            lock (_staticLock)
            {
                _pooledThreads.Add(worker);
				_lastNewThread = Environment.TickCount;
			}

			worker.Start();
		}
		
		private void PoolManagerThread()
		{
			bool working = true;
			lock (_staticLock)
			{
				working = _running;
			}

			while (working)
			{
                if (!_threadMustDie && !_paused)
                {
					lock (_staticLock)
					{
						// Grows when every worker is busy, more than 5 s have passed since the
						// last new thread, more than one job is queued, and the pool is below max.
						// For example, with 2 workers both busy, 3 jobs queued and the last thread
						// started 6 s ago, a third worker starts.
						if (_busyThreadCount == _currPoolSize &&
							Environment.TickCount - _lastNewThread > 5000 &&
							(_highPrioJobs.Count + _medPrioJobs.Count + _lowPrioJobs.Count > 1) &&
							_currPoolSize < _maxPoolSize)
						{
							_lastKilledThread = Environment.TickCount;
							StartWorkerThread();
						}
						else
						{
							// Shrinks when the pool is above min, more than 20 s have passed since
							// the last retirement or growth, no job is queued, and at least one
							// worker is idle.
							if (_currPoolSize > _minPoolSize &&
								Environment.TickCount - _lastKilledThread > 20000 &&
								(_highPrioJobs.Count + _medPrioJobs.Count + _lowPrioJobs.Count == 0) &&
								_busyThreadCount < _currPoolSize)
							{
								// Monitor locks are reentrant, so this inner lock on the same
								// object does not block the thread that already holds it.
								lock (_staticLock)
								{
									// The flag makes the next worker that checks it exit; the next
									// one retires 20 s later at the earliest.
									_threadMustDie = true;
									_lastKilledThread = Environment.TickCount;
								}
							}
						}
					}
				}
				else
				{
					if (!_paused) // if _threadMustDie == true && not paused...
					{
						// A retirement is still pending, but jobs have arrived, so the flag is
						// cleared and the workers stay to run them.
						if (_highPrioJobs.Count + _medPrioJobs.Count + _lowPrioJobs.Count > 0)
						{
							lock (_staticLock)
							{
								_threadMustDie = false;
							}
						}
					}
				}

				lock (_staticLock)
				{
					working = _running;
				}

				Thread.Sleep(100);
			}
		}
		
		private void WorkerThread()
		{
			try
			{
				bool working = true;
				bool paused  = false;
                lock (_staticLock)
                {
					working = _running;
					paused  = _paused;
				}

				while (working)
                {
					lock (_staticLock)
					{
						// Checked before a job is taken, so a retiring worker never leaves a job
						// it has already dequeued.
						if (_threadMustDie)
						{
							_threadMustDie = false;

							_pooledThreads.Remove(Thread.CurrentThread);

							return;
						}																	 
					}

                    JobDescriptor job = null;
					lock (_staticLock)
					{
						if (_highPrioJobs.Count > 0)
						{
							job = _highPrioJobs.Dequeue();
							// High-priority jobs run at Normal thread priority; after each round
							// the thread goes back to BelowNormal.
							Thread.CurrentThread.Priority = ThreadPriority.Normal;
						}
						else if (_medPrioJobs.Count > 0)
						{
							job = _medPrioJobs.Dequeue();
						}
						else if (_lowPrioJobs.Count > 0)
						{
							job = _lowPrioJobs.Dequeue();
						}
					}

					if (null != job)
					{
						Interlocked.Increment(ref _busyThreadCount);
						try
						{
							object result;
							result = job.Item.ThreadMethod();

							// Disposal happens before the completion handler, and only when the
							// item is IDisposable and opts in with LetThreadPoolDispose.
							if (job.Item is IDisposable &&
								job.Item.LetThreadPoolDispose)
							{
								(job.Item as IDisposable).Dispose();
							}

							if (null != job.CompletionHandler)
							{
								job.CompletionHandler(result);
							}
						}
						catch (Exception ex)
						{
							// Exceptions from the job, from Dispose or from the completion handler
							// all come here; with no handler they are dropped and the worker goes
							// on.
							if (null != job.ExceptionHandler)
							{
								job.ExceptionHandler(ex);
							}
						}
						finally
						{
							// The finally block keeps the busy count correct even when the job
							// throws.
							Interlocked.Decrement(ref _busyThreadCount);
						}																				 
					}
					else
					{
						lock (_staticLock)
						{
							if (_busyThreadCount == 0)
							{
								// Records the time when no job was found and no worker was busy.
								_lastIdle = Environment.TickCount;
							}
						}
					}

					Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

					// wait 50ms time to get next job...
					do
					{
						Thread.Sleep(50);

						lock (_staticLock)
						{
							paused = _paused;
							working = _running;
						}

						if (!working)
						{ // kill thread...
							// On shutdown the worker returns without leaving _pooledThreads;
							// Shutdown removes it after joining it.
							return;
						}

					} while (paused);  // loop here while paused

					lock (_staticLock)
					{
						working = _running;
					}
				}
			}
			finally
			{
				// Runs on every exit, both retirement and shutdown, so the pool size stays
				// correct.
				Interlocked.Decrement(ref _currPoolSize);
			}
		}

		#region IThreadPool

		public void QueueJob(IThreadPoolWorkerItem item)
		{
			QueueJob(item, null, null);
		}

		/// <summary>
		/// Only enqueues the job, and an idle worker picks it up within about 50 ms. Any priority
		/// other than High or Medium goes to the low queue. Handlers run on the worker thread.
		/// </summary>
		public void QueueJob(IThreadPoolWorkerItem item,
							                 ThreadCompleteDelegate completionHandler,
							                 ThreadExceptionDelegate exceptionHandler)
		{
            JobDescriptor desc = new JobDescriptor(item, completionHandler, exceptionHandler);
            lock (_staticLock)
			{
				if (item.Priority == ThreadItemPriority.High)
				{
					_highPrioJobs.Enqueue(desc);
				}
				else if (item.Priority == ThreadItemPriority.Medium)
				{
					_medPrioJobs.Enqueue(desc);
				}
				else
				{
					_lowPrioJobs.Enqueue(desc);
				}
			}
		}
		#endregion
	}
}
