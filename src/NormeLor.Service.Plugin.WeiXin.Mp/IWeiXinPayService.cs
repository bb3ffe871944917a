using NormeLor.Frame.Core.Common.Model;
using NormeLor.Plugin.Models.WeiXin;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Mp
{

	/// <summary>
	/// 微信支付-第三方实现接口
	/// </summary>
	public interface IWeiXinPayService
	{
		/// <summary>
		/// 统一下单获取  prepay_id
		/// </summary>
		/// <param name="paymodel">支付信息参数</param>
		/// <returns>支付订单</returns>
		ResultBaseModel CreatUnifiedorder(WxPayModel paymodel, WxPayInfo info);
		/// <summary>
		/// Jsapi获取支付参数
		/// </summary>
		/// <param name="prepayId"></param>
		/// <returns></returns>
		WxPayConfig ShowPayConfig(string prepayId, WxPayInfo info);
		/// <summary>
		/// 微信支付成功通知
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		Task<ResultBaseModel> CheckPayRequestAsync(string xml, WxPayInfo info);

	}
}
