// Senparc.Weixin.MP 的替身（stub）：此处的 NuGet 不提供该包；AccessToken 与 Ticket 的微信应答。
namespace Senparc.Weixin.MP.Entities
{
	/// <summary>
	/// AccessToken 应答
	/// </summary>
	public class AccessTokenResult
	{
		public string access_token { get; set; }
		public int expires_in { get; set; }
		public string errmsg { get; set; }
	}

	/// <summary>
	/// Ticket 应答
	/// </summary>
	public class JsApiTicketResult
	{
		public string ticket { get; set; }
		public int expires_in { get; set; }
		public string errmsg { get; set; }
	}
}
