/*
 * Runs a queue of sub-jobs one at a time on the calling thread, retrying each failing one and
 * reporting progress after each through the status-changed event. Add enqueues under a lock on the
 * queue and counts the total, so jobs can be added while Do runs. For each sub-job, Do tries up to
 * RETRY_TIMES calls; some error types end retries early or block until the internet reconnects or
 * the executor is cancelled. A failure or cancel while jobs remain clears the rest of the queue.
 * Stop only sets the cancel flag, while Close also empties the queue.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Win32;

namespace ZennoLix.Weblib
{
	public class JobExecutor : WebRequestJob
	{
		private bool _isCancelled;
		/// <summary>
		/// Counts every job ever added; it is not reduced on dequeue or Clear, so it serves as the
		/// denominator for progress reports.
		/// </summary>
		private int _totalTaskCount;
		private Queue<WebRequestJob> _subTaskQueue = new Queue<WebRequestJob>();
		private WebRequestJob _currentTask;

		/// <summary>
		/// This is the number of attempts, not extra retries: 5 means at most 5 calls to a
		/// sub-job's Do.
		/// </summary>
		private static readonly int RETRY_TIMES = 5;

		public JobExecutor(SAWebServiceManager serviceManager, WebRequestJobCategory jobCategory)
			: base(serviceManager)
		{
			JobCategory = jobCategory;
		}

		/// <summary>
		/// Used by Scheduler to create a batch job
		/// </summary>
		/// <param name="jobCategory">Job description for UI display</param>
		/// <param name="playerID">associated PlayereID</param>
		public JobExecutor(SAWebServiceManager serviceManager, WebRequestJobCategory jobCategory, Guid playerID, object request = null)
			: base(serviceManager, playerID, request)
		{
			this.JobCategory = jobCategory;
		}

		public void Add(WebRequestJob task)
		{
			lock (_subTaskQueue)
			{
				_subTaskQueue.Enqueue(task);
				_totalTaskCount = _totalTaskCount + 1;
			}
		}

		/// <summary>
		/// Job execution
		/// All of the tasks are in thread
		/// </summary>
		/// <returns>Execution result</returns>
		public override WebRequestJobResult Do()
		{
			this.JobStatus = WebRequestJobStatus.Processing;

			// The count is read outside the lock, so the locked recheck below guards against
			// another thread emptying the queue in between.
			while (_subTaskQueue.Count > 0)
			{
				// Task cancellation 
				if (_isCancelled)
				{
					break;
				}

				var task = default(WebRequestJob);
				lock (_subTaskQueue)
				{
					if (_subTaskQueue.Count > 0)
					{
						task = _subTaskQueue.Dequeue();
					}
				}

				if (task != null)
				{
					_currentTask = task;
					this.Description = _currentTask.Description;

					var result = default(WebRequestJobResult);

					// Trace: retryCount starts at 5 and each failed attempt subtracts 1, so
					// attempts run at 5,4,3,2,1 and the loop stops after the fifth. Setting it to
					// 0 in a case gives -1 after the decrement, which ends the loop after that
					// single attempt.
					int retryCount = RETRY_TIMES;

					// Execution
					do
					{
						result = task.Do();
						if (!result.IsFault)
						{
							break;
						}

						//Let it wait while no network or service service
						switch (result.ErrorType)
						{
							case WebRequestJobErrorType.TokenExpired:
								var deviceToken = RegistryHelper.GetRegValue<string>(
									Registry.CurrentUser,
									SAWebConstants.REG_SIGNAPP,
									SAWebConstants.REG_NETID
								);

								break;

							case WebRequestJobErrorType.NetworkError:
								if (_serviceManager.InternetStatus == NetworkStatus.Disconnected)
								{
									// SpinUntil has no timeout here, so this thread waits until
									// the status turns Connected or Stop is called.
									SpinWait.SpinUntil(() => (_serviceManager.InternetStatus == NetworkStatus.Connected || _isCancelled));
								}
								break;

							case WebRequestJobErrorType.ServiceUnavailable:
								// A disabled service ends retries at once, while an enabled
								// service that is merely offline waits for connectivity before the
								// next attempt.
								if (!_serviceManager.ServiceStatus.IsEnabled)
								{
									retryCount = 0;
								}
								else if (_serviceManager.InternetStatus == NetworkStatus.Disconnected)
								{
									SpinWait.SpinUntil(() => (_serviceManager.InternetStatus == NetworkStatus.Connected || _isCancelled));
								}
								break;

							case WebRequestJobErrorType.ParameterFault:
							case WebRequestJobErrorType.PlayerBelongToAnotherAccount:
								retryCount = 0;		//Exit operation when it is parameter error
								break;

							case WebRequestJobErrorType.ServerQueryTimeout:
								break;

							default:
								break;
						}

						retryCount -= 1;

					}
					while (!_isCancelled && result.IsFault && retryCount > 0);

					// Check whether the tasks are completed
					if (_subTaskQueue.Count > 0)
					{
						if (result.IsFault || _isCancelled)
						{
							lock (_subTaskQueue)
							{
								_subTaskQueue.Clear();
							}

							this.JobStatus = (_isCancelled) ? WebRequestJobStatus.Cancel : WebRequestJobStatus.Fail;
						}
					}
					else
					{
						this.JobStatus = (result.IsFault) ? WebRequestJobStatus.Fail : WebRequestJobStatus.Success;
					}
					
					// Changes of Job and all tasks
					OnWebRequestJobStatusChanged(task, _totalTaskCount, _subTaskQueue.Count);
				}
			}

			// The batch outcome is carried by JobStatus and the status-changed events, not by the
			// return value.
			return null;
		}

		public override void Stop()
		{
			_isCancelled = true;
		}

		public void Close()
		{
			_isCancelled = true;
			lock (_subTaskQueue)
			{
				_subTaskQueue.Clear();
			}
		}

		public override string GetLog()
		{
			try
			{
				// Before any job has been dequeued _currentTask is null, and the resulting
				// exception is caught so that null is returned.
				return _currentTask.GetLog();
			}
			catch
			{
				return null;
			}
		}
	}
}
