/*
 * Plain settings holder: app id and secret, a switch and address for a web token site, and a
 * Key/Encrypt pair for each of the three WebTokenType values.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// AccessToken 与 Ticket 配置
	/// </summary>
	public class WeiXinTokenConfig
	{
		public string AppId { get; set; }
		public string Appsecret { get; set; }
		public bool IsWebToken { get; set; }
		public string WebTokenSite { get; set; }
		public string AccessKey { get; set; }
		public string AccessEncrypt { get; set; }
		public string JsapiKey { get; set; }
		public string JsapiEncrypt { get; set; }
		public string CardKey { get; set; }
		public string CardEncrypt { get; set; }
	}
}
