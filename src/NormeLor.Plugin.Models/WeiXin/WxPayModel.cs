/*
 * Unified-order fields; the example host sets only Openid, OutTradeNo, TotalFee and TradeType,
 * leaving others null or zero.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 统一下单的订单参数
	/// </summary>
	public class WxPayModel
	{
		public string Body { get; set; }
		public string Attach { get; set; }
		public string OutTradeNo { get; set; }
		public int TotalFee { get; set; }
		public string SpbillCreateIp { get; set; }
		public int PayTime { get; set; }
		public string TradeType { get; set; }
		public string Openid { get; set; }
	}
}
