/*
 * OpenId with Success and Msg; the tests expect failed decryption to put AuthorizeLoginUrl in
 * OpenId.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 微信用户 OpenId
	/// </summary>
	public class WxUserOpenId
	{
		public string OpenId { get; set; }
		public bool Success { get; set; }
		public string Msg { get; set; }
	}
}
