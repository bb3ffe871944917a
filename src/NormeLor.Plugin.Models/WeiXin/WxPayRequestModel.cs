/*
 * Payment notification fields named exactly as its XML elements; StringHelper.DeserializeXml
 * matches property names case-sensitively.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 微信支付结果通知
	/// </summary>
	public class WxPayRequestModel
	{
		public string return_code { get; set; }
		public string result_code { get; set; }
		public string out_trade_no { get; set; }
		public string openid { get; set; }
		public int total_fee { get; set; }
		public string sign { get; set; }
	}
}
