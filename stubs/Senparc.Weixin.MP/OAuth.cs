// Senparc.Weixin.MP 的替身（stub）：此处的 NuGet 不提供该包；网页授权的微信应答。
namespace Senparc.Weixin.MP.AdvancedAPIs.OAuth
{
	/// <summary>
	/// 网页授权 access_token 应答
	/// </summary>
	public class OAuthAccessTokenResult
	{
		/// <summary>
		/// Unlike Senparc's class, this stub has no expires_in, refresh_token or scope.
		/// </summary>
		public string access_token { get; set; }
		public string openid { get; set; }
		public string errmsg { get; set; }
	}

	/// <summary>
	/// 网页授权用户信息
	/// </summary>
	public class OAuthUserInfo
	{
		public string openid { get; set; }
		public string nickname { get; set; }
		public int sex { get; set; }
		public string province { get; set; }
		public string city { get; set; }
		public string country { get; set; }
		public string headimgurl { get; set; }
		public string unionid { get; set; }
	}
}
