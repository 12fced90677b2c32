/*
 * Holds one player record as sent by the service; JSON keys map onto differently named internal
 * properties with private setters.
 */
using System;

namespace ZennoLix.Weblib
{
	public class SAWebPlayerContent
	{
		[Newtonsoft.Json.JsonProperty("uuid")]
		internal System.Guid PlayerID { get; private set; }

		/// <summary>
		/// The JSON "lanid" field fills PlayerMac.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("lanid")]
		internal string PlayerMac { get; private set; }

		[Newtonsoft.Json.JsonProperty("name")]
		internal string PlayerName { get; private set; }

		/// <summary>
		/// Holds the "channel_index" drive path, not "channel_url".
		/// </summary>
		[Newtonsoft.Json.JsonProperty("channel_index")]
		internal string ChannelURL { get; private set; }

		/// <summary>
		/// Kept as the raw string the service sends, not parsed into a date.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("heartbeat")]
		internal string HeartBeat { get; private set; }

		internal SAWebPlayerContent()
		{
			PlayerID = System.Guid.Empty;
			PlayerMac = null;
			PlayerName = null;
			ChannelURL = null;
			HeartBeat = null;
		}
	}
}
