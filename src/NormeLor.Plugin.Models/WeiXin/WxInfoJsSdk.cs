/*
 * Carries wx.config parameters (app id, timestamp, nonce, signature, debug flag), with the API
 * list as one string and a Succes flag.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// wx.config 数据
	/// </summary>
	public class WxInfoJsSdk
	{
		public bool Debug { get; set; }
		public string AppId { get; set; }
		public string Timestamp { get; set; }
		public string NonceStr { get; set; }
		public string Signature { get; set; }
		public string JsApiList { get; set; }
		public bool Succes { get; set; }
	}
}
