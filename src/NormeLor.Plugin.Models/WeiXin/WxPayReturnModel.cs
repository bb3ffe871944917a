/*
 * Unified-order reply: the two status codes and the prepay_id.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 统一下单的微信应答
	/// </summary>
	public class WxPayReturnModel
	{
		public string return_code { get; set; }
		public string result_code { get; set; }
		public string prepay_id { get; set; }
	}
}
