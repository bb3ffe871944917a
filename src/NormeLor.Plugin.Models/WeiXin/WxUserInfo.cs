/*
 * User profile with Success and Msg; the tests encrypt it as JSON with
 * EncryptServerHelper.ShowEncrypt and expect DecryptUserInfo to restore it.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 微信用户信息
	/// </summary>
	public class WxUserInfo
	{
		public string OpenId { get; set; }
		public string Nickname { get; set; }
		public int Sex { get; set; }
		public string Province { get; set; }
		public string City { get; set; }
		public string Country { get; set; }
		public string Headimgurl { get; set; }
		public string Unionid { get; set; }
		public bool Success { get; set; }
		public string Msg { get; set; }
	}
}
