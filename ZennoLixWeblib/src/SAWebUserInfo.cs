/*
 * Holds user details from JSON, where the "name" key fills AppName; every field starts as an empty
 * string, not null.
 */
namespace ZennoLix.Weblib
{
	public class SAWebUserInfo
	{
		[Newtonsoft.Json.JsonProperty("name")]
		public string AppName { get; internal set; }

		[Newtonsoft.Json.JsonProperty("email")]
		public string Email { get; internal set; }

		[Newtonsoft.Json.JsonProperty("usageState")]
		public string UsageState { get; internal set; }

		public SAWebUserInfo()
		{
			AppName = string.Empty;
			Email = string.Empty;
			UsageState = string.Empty;
		}
	}
}
