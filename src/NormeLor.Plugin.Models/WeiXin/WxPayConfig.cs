/*
 * Carries the parameters a JSAPI payment call needs; SignType is MD5 unless a caller sets it.
 */
namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// JSAPI 支付参数
	/// </summary>
	public class WxPayConfig
	{
		public string Appid { get; set; }
		public string TimeStamp { get; set; }
		public string NonceStr { get; set; }
		public string Package { get; set; }
		public string SignType { get; set; } = "MD5";
		public string PaySign { get; set; }
	}
}
