/*
 * The tests read these settings from config/WeiXinMp.json: with IsAuthorize the user service
 * returns AuthorizeOpenId, the two Encrypt values are decryption keys, and failures give
 * AuthorizeLoginUrl.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 用户信息配置
	/// </summary>
	public class WeiXinUserInfoConfig
	{
		public bool IsAuthorize { get; set; }
		public string AuthorizeOpenId { get; set; }
		public string AuthorizeNickname { get; set; }
		public string AuthorizeHeadimgurl { get; set; }
		public string AuthorizeUnionid { get; set; }
		public string AuthorizeLoginUrl { get; set; }
		public string InfoEncrypt { get; set; }
		public string OpenidEncrypt { get; set; }
	}
}
