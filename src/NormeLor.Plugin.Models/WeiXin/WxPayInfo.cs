/*
 * Merchant settings; the tests sign payments with PayApi as the MD5 key.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 商户支付信息
	/// </summary>
	public class WxPayInfo
	{
		public string Appid { get; set; }
		public string MchId { get; set; }
		public string PayApi { get; set; }
		public string NotifyUrl { get; set; }
	}
}
