/*
 * Base class for web jobs: it gives each job a fresh JobID and assign time, tracks the job's
 * status, result and optional player, and raises the status-changed event. Subclasses implement Do
 * and end it through CreateJobSuccessResponse or CreateJobErrorResponse, which set both JobStatus
 * and JobResult. The JobStatus setter stamps FinishTime whenever the status moves into a finished
 * state. GetLog and the event arguments read these fields, so their values depend on the order in
 * which Do updates them.
 */
using System;
using Microsoft.Win32;

namespace ZennoLix.Weblib
{
	public abstract class WebRequestJob
	{
		public event JobStatusChangedHandler JobStatusChanged;
		public WebRequestJobCategory JobCategory { get; protected set; }
		public DateTime? AssignTime { get; private set; }
		public DateTime? FinishTime { get; protected set; }
		public Guid JobID { get; private set; }
		public string Description { get; protected set; }
		public object Request { get; protected set; }

		/// <summary>
		/// Any state other than Processing or Waiting counts as finished, including Cancel.
		/// </summary>
		public bool IsFinished
		{
			get { return (_jobStatus != WebRequestJobStatus.Processing && _jobStatus != WebRequestJobStatus.Waiting); }
		}

		protected SAWebServiceManager _serviceManager;

		private WebRequestJobStatus _jobStatus;

		public WebRequestJobStatus JobStatus
		{
			get { return _jobStatus; }
			// Setting the same value does nothing, so a repeated Fail keeps the first FinishTime,
			// while Fail to Success stamps a new time.
			internal set
			{
				if (_jobStatus != value)
				{
					_jobStatus = value;
					if (IsFinished)
					{
						FinishTime = DateTime.UtcNow;
					}
				}
			}
		}

		public Guid PlayerID { get; private set; }

		public string PlayerMAC { get; private set; }

		public WebRequestJobResult JobResult { get; protected set; }

		public abstract WebRequestJobResult Do();

		/// <summary>
		/// The arguments include a fresh GetLog call, so an overridden GetLog that throws would
		/// surface here.
		/// </summary>
		public void OnWebRequestJobStatusChanged(WebRequestJob subTask, int totalTaskCount, int remainingTaskCount)
		{
			if (this.JobStatusChanged != null)
			{
				JobStatusChanged(this
					, new WebRequestJobStatusChangeEventArgs(subTask, this.PlayerID, this.PlayerMAC, this.JobID, this.JobCategory
						, this.JobStatus, this.Description, this.GetLog(), totalTaskCount, remainingTaskCount, this.Request));
			}
		}

		public WebRequestJob()
		{
			_serviceManager = null;
			JobID = Guid.NewGuid();
			_jobStatus = WebRequestJobStatus.Waiting;
			AssignTime = DateTime.UtcNow;
			JobResult = null;
		}

		public WebRequestJob(SAWebServiceManager serviceManager)
		{
			_serviceManager = serviceManager;
			JobID = Guid.NewGuid();
			_jobStatus = WebRequestJobStatus.Waiting;
			AssignTime = DateTime.UtcNow;
			JobResult = null;
		}

		public WebRequestJob(SAWebServiceManager serviceManager, Guid playerID, object request = null)
			: this(serviceManager)
		{
			// With Guid.Empty, PlayerID, PlayerMAC and Request all stay unset, even when a request
			// object is passed in.
			if (playerID != Guid.Empty)
			{
				PlayerID = playerID;
				PlayerMAC = SAWebHelper.GetMac(playerID);
				Request = request;
			}
		}

		/// <summary>
		/// Two jobs match on PlayerID and JobCategory when the argument is not Processing; JobID is
		/// not compared.
		/// </summary>
		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}

			var another = other as WebRequestJob;
			if (another == null)
			{
				return false;
			}

			if (PlayerID == another.PlayerID && JobCategory == another.JobCategory && another.JobStatus != WebRequestJobStatus.Processing)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Example for a failed job: "\r\nStatus: Fail\r\nError Type: Unknown\r\nError: ..." then
		/// the assign time, then the finish time, or "null" while the job is unfinished.
		/// </summary>
		public virtual string GetLog()
		{
			return "\r\nStatus: " + JobStatus
				+ ((JobResult != null) ? "\r\nError Type: " + JobResult.ErrorType.ToString()
					+ "\r\nError: " + ((JobResult.ErrorMessage != null) ? JobResult.ErrorMessage.ToString() : null) : "")
				+ "\r\nAssign Time: " + AssignTime.ToString()
				+ "\r\nFinish Time: " + ((IsFinished) ? FinishTime.ToString() : "null");
		}

		/// <summary>
		/// Cancel counts as finished, so stopping also stamps FinishTime.
		/// </summary>
		public virtual void Stop()
		{
			JobStatus = WebRequestJobStatus.Cancel;
		}

		protected WebRequestJobResult CreateJobErrorResponse(WebRequestJobErrorType type, object webResponseData, Exception errorMessage = null)
		{
			// The status is set before JobResult is replaced, so a GetLog call made in between
			// would still show the earlier result.
			this.JobStatus = WebRequestJobStatus.Fail;

			this.JobResult = new WebRequestJobResult
			{
				IsFault = true,
				WebRequestResponse = webResponseData,
				ErrorType = type,
				ErrorMessage = errorMessage
			};

			return JobResult;
		}

		protected WebRequestJobResult CreateJobSuccessResponse(object webResponseData)
		{
			this.JobStatus = WebRequestJobStatus.Success;

			this.JobResult = new WebRequestJobResult()
			{
				IsFault = false,
				WebRequestResponse = webResponseData,
				ErrorType = WebRequestJobErrorType.None
			};

			return this.JobResult;
		}

		public delegate void JobStatusChangedHandler(object sender, WebRequestJobStatusChangeEventArgs args);
	}
}
