/*
 * Pairs a player with the manager's network and drive, either by a player ID and SMIL path (LAN)
 * or by a pairing code (WAN). The constructor that is used decides the path: a null or empty
 * pairing code sends AddPlayerByID, otherwise AddPlayerByPairingCode. A reply counts as success
 * only when it is not a fault, carries data, and its result string passes the manager's success
 * check. A non-fault reply that fails that check becomes RequestError and keeps the response data
 * for the caller.
 */
using System;

namespace ZennoLix.Weblib
{
	public class PairPlayerJob : WebRequestJob
	{
		/// <summary>
		/// Only the LAN constructor sets the name; it is cleaned of single quotes when Do runs, so
		/// Name reports the cleaned value afterwards.
		/// </summary>
		private string _playerName;
		private string _pairingCode;
		private string _pathToSmil;

		public string Name { get { return _playerName; } }
		public string PathToSmil { get { return _pathToSmil; } }

		/// <summary>
		/// For LAN
		/// </summary>
		/// <param name="serviceManager">Web service</param>
		/// <param name="playerID">Paired Player's ID</param>
		/// <param name="subPathToSmil">SMIL path to be added</param>
		/// <param name="playerName">New player's Name</param>
		public PairPlayerJob(SAWebServiceManager serviceManager, Guid playerID, string subPathToSmil, string playerName = null)
			: base(serviceManager, playerID)
		{
			_playerName = playerName;
			_pathToSmil = subPathToSmil;
			this.JobCategory = WebRequestJobCategory.PairFromLAN;
			this.Description = "Pairing...";
		}

		/// <summary>
		/// For WAN
		/// </summary>
		/// <param name="serviceManager">Web service</param>
		/// <param name="pairingCode">Paring code obtained from Player</param>
		public PairPlayerJob(SAWebServiceManager serviceManager, string pairingCode)
			: base(serviceManager)
		{
			_pairingCode = pairingCode;
			this.JobCategory = WebRequestJobCategory.PairByPairingCode;
			this.Description = "Pairing...";
		}

		public override WebRequestJobResult Do()
		{
			JobStatus = WebRequestJobStatus.Processing;

			// Both NetworkID and DriveID are read only after this check, so neither is touched on
			// an unavailable manager.
			if (_serviceManager == null || !_serviceManager.ServiceStatus.IsConnect || !_serviceManager.ServiceStatus.IsEnabled)
			{
				return CreateJobErrorResponse(WebRequestJobErrorType.ServiceUnavailable, null, new Exception("Service Manager is Unavailable."));
			}

			var networkID = this._serviceManager.NetworkID;
			var driveID = this._serviceManager.DriveID;

			try
			{
				var response = default(SAWebServiceAdapter<DBNull, SAWebAddPlayerAdapter.SAWebAddPlayerResponse>.SAWSResponse);

				// Make sure the names don't contain single quotes (single quotes in names will make device disconnected from OTW)
				if (_playerName != null && _playerName.Contains("'"))
				{
					_playerName = _playerName.Replace("'", string.Empty);
				}

				// The WAN constructor leaves the player ID empty, so this branch choice must stay
				// tied to the pairing code.
				if (String.IsNullOrEmpty(_pairingCode))
				{
					response = SAWebAddPlayerAdapter.AddPlayerByID(networkID, driveID, PlayerID.ToString(), _pathToSmil, _playerName);
				}
				else
				{
					response = SAWebAddPlayerAdapter.AddPlayerByPairingCode(networkID, driveID, _pairingCode, _playerName);
				}

				if (!response.IsFault && response.ResponseData != null)
				{
					var playerData = response.ResponseData;
					// An HTTP-level success can still carry a failed result in the body, which is
					// why the result string is checked separately.
					if (SAWebServiceManager.IsAPIQuerySuccess(playerData.Result))
					{
						return CreateJobSuccessResponse(response.ResponseData);
					}
					else
					{
						// Unlike the other error paths, this one passes the response data on so
						// the server's reply is not lost.
						return CreateJobErrorResponse(WebRequestJobErrorType.RequestError, response.ResponseData);
					}
				}
				else
				{
					// Same status mapping as the list job, except that a 404 falls through to
					// Unknown here instead of counting as success.
					if (response.StatusCode == null)
					{
						if (this._serviceManager.InternetStatus == NetworkStatus.Disconnected)
						{
							return CreateJobErrorResponse(WebRequestJobErrorType.NetworkError, null, response.Exception);
						}
						return CreateJobErrorResponse(WebRequestJobErrorType.Unknown, null, response.Exception);
					}
					else if (response.StatusCode == System.Net.HttpStatusCode.PaymentRequired && response.StatusCode != null)
					{
						return CreateJobErrorResponse(WebRequestJobErrorType.TokenExpired, null, response.Exception);
					}
					else if ((response.StatusCode == System.Net.HttpStatusCode.GatewayTimeout && response.StatusCode != null))
					{
						return CreateJobErrorResponse(WebRequestJobErrorType.ServerQueryTimeout, null, response.Exception);
					}

					return CreateJobErrorResponse(WebRequestJobErrorType.Unknown, null);
				}
			}
			catch (Exception err)
			{
				// Argument exceptions from the adapter, such as an empty SMIL path on the LAN
				// path, are caught here and reported as Unknown.
				return CreateJobErrorResponse(WebRequestJobErrorType.Unknown, null, err);
			}
		}

		public override string GetLog()
		{
			// For a pairing-code job, PlayerID is Guid.Empty, so the log shows the empty GUID.
			return "Action: Pair player\r\nPlayer: " + this.PlayerID.ToString() + base.GetLog();
		}
	}
}
