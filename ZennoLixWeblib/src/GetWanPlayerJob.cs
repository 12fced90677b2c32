/*
 * Fetches the whole player list for the service manager's network as a heartbeat-category job and
 * turns the adapter's reply into a job result. Do first requires a manager that is connected and
 * enabled, then calls the list adapter with the manager's NetworkID. A non-fault reply with data
 * becomes a success that carries the response data. Failures are mapped by HTTP status, and any
 * thrown exception becomes an Unknown error. Because the CreateJob helpers set JobStatus, every
 * return path also leaves the job finished.
 */
using System;

namespace ZennoLix.Weblib
{
	internal class GetWanPlayerJob : WebRequestJob
	{
		public GetWanPlayerJob(SAWebServiceManager serviceManager, Guid playerID)
			: base(serviceManager, playerID)
		{
			this.JobCategory = WebRequestJobCategory.HeartBeat;
			this.Description = "Refreshing...";
		}

		public GetWanPlayerJob(SAWebServiceManager serviceManager)
			: base(serviceManager)
		{
			this.JobCategory = WebRequestJobCategory.HeartBeat;
			this.Description = "Refreshing...";
		}

		public override WebRequestJobResult Do()
		{
			JobStatus = WebRequestJobStatus.Processing;

			// This is checked before NetworkID is read, so a missing or disabled manager gives
			// ServiceUnavailable without touching the network.
			if (_serviceManager == null || !_serviceManager.ServiceStatus.IsConnect || !_serviceManager.ServiceStatus.IsEnabled)
			{
				return CreateJobErrorResponse(WebRequestJobErrorType.ServiceUnavailable, null, new Exception("Service Manager is Unavailable."));
			}

			var networkID = _serviceManager.NetworkID;

			try
			{
				var response = SAWebListPlayerAdapter.GetAllPlayers(networkID);

				if (!response.IsFault && response.ResponseData != null)
				{
					return CreateJobSuccessResponse(response.ResponseData);
				}
				else
				{
					// No status code means no HTTP answer arrived, so the manager's internet
					// status decides whether the error is NetworkError or Unknown.
					if (response.StatusCode == null)
					{
						if (this._serviceManager.InternetStatus == NetworkStatus.Disconnected)
						{
							return CreateJobErrorResponse(WebRequestJobErrorType.NetworkError, null, response.Exception);
						}
						return CreateJobErrorResponse(WebRequestJobErrorType.Unknown, null, response.Exception);
					}
					if (response.StatusCode == System.Net.HttpStatusCode.PaymentRequired && response.StatusCode != null)
					{
						return CreateJobErrorResponse(WebRequestJobErrorType.TokenExpired, null, response.Exception);
					}
					if (response.StatusCode == System.Net.HttpStatusCode.GatewayTimeout && response.StatusCode != null)
					{
						return CreateJobErrorResponse(WebRequestJobErrorType.ServerQueryTimeout, null, response.Exception);
					}
					// A 404 counts as success with null data, so callers must handle an empty
					// result rather than an error.
					if (response.StatusCode == System.Net.HttpStatusCode.NotFound && response.StatusCode != null)
					{
						return CreateJobSuccessResponse(null);
					}
					//Unknown error
					return CreateJobErrorResponse(WebRequestJobErrorType.Unknown, null);
				}
			}
			catch (Exception err)
			{
				// Exceptions thrown from the adapter, including its argument checks on an empty
				// NetworkID, end up here as Unknown errors.
				return CreateJobErrorResponse(WebRequestJobErrorType.Unknown, null, err);
			}
		}

		public override string GetLog()
		{
			return "Action: Refreshing players" + base.GetLog();
		}
	}
}
