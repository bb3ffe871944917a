using NormeLor.Plugin.Models.WeiXin;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Mp
{
	/// <summary>
	/// 微信JasSdk-第三方实现接口
	/// </summary>
	public interface IWeiXinJsSdkService
	{
		/// <summary>
		/// 获取生成wx.config的数据 JSApiList 默认[分享到微信好友，分享到微信朋友圈，分享到QQ，分享到微博]
		/// </summary>
		/// <param name="url">调用JS接口页面的完整URL</param>
		/// <param name="jsapiTicket">公众号用于调用微信JS接口的临时票据</param>
		/// <returns></returns>
		Task<WxInfoJsSdk> ShowJsSdkAsync(string url, string jsapiTicket);

		/// <summary>
		/// 获取生成wx.config的数据 自定义JsApiList
		/// </summary>
		/// <param name="url">调用JS接口页面的完整URL</param>
		/// <param name="jsApiList">JS接口列表</param>
		/// <returns></returns>
		Task<WxInfoJsSdk> ShowJsSdkAsync(string url, IList<string> jsApiList, string jsapiTicket);
	}
}
