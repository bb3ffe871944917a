/*
 * Handles WeChat Pay for web pages in three steps. CreatUnifiedorder builds a signed XML unified
 * order, posts it and returns the prepay_id. ShowPayConfig turns that prepay_id into signed
 * parameters for the in-page payment call. CheckPayRequestAsync parses a payment notification,
 * checks its signature and records the trade number in Redis so repeats are recognised. Every
 * signature goes through CreatSign with the merchant key held in WxPayInfo.PayApi.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Extensions;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Plugin.Models.WeiXin;
using NormeLor.Service.Plugin.Caches;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Mp.Implementation
{
	/// <summary>
	/// 微信支付
	/// </summary>
	public class WeiXinPayService : ServiceBase, IWeiXinPayService
	{
		readonly IRedisCachesService redisCachesService;
		private readonly ILogger _logger;

		/// <summary>
		/// 微信支付
		/// </summary>
		/// <param name="loggerFactory"></param>
		/// <param name="_redisCachesService"></param>
		public WeiXinPayService(ILoggerFactory loggerFactory,
			IRedisCachesService _redisCachesService
			)
		{
			redisCachesService = _redisCachesService;
			_logger = loggerFactory.CreateLogger<WeiXinPayService>();

		}


		/// <summary>
		/// Returns Success true with the prepay_id in Code. On a transport failure, Msg and Code
		/// come from the HTTP helper. An empty or non-SUCCESS reply only logs the request and
		/// response, then returns an unsuccessful result with no message.
		/// </summary>
		public ResultBaseModel CreatUnifiedorder(WxPayModel paymodel, WxPayInfo info)
		{
			var result = new ResultBaseModel();
			var reqdata = CreatUnifiedorderXml(paymodel, info);
			var res = PostUnifiedorder(reqdata);
			if (!res.Success)
			{
				result.Msg = res.Msg;
				result.Code = res.Code;
				return result;
			}
			if (string.IsNullOrEmpty(res.Value))
			{
				_logger.LogError(reqdata);
				_logger.LogError(res.Value);
				return result;
			}
			var returnmodel = StringHelper.DeserializeXml<WxPayReturnModel>(res.Value);
			// Both return_code (communication) and result_code (business) must be SUCCESS; if
			// either is not, no prepay_id is taken.
			if (returnmodel == null || returnmodel.return_code != "SUCCESS" || returnmodel.result_code != "SUCCESS")
			{
				_logger.LogError(reqdata);
				_logger.LogError(res.Value);
				return result;
			}
			result.Success = true;
			result.Code = returnmodel.prepay_id;
			return result;
		}
		/// <summary>
		/// 创建H5支付参数配置
		/// </summary>
		/// <param name="prepayId"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public WxPayConfig ShowPayConfig(string prepayId, WxPayInfo info)
		{
			var payConfig = new WxPayConfig()
			{
				Appid = info.Appid
			};
			// TimeStamp is whole seconds since the Unix epoch in UTC; integer division by
			// TicksPerSecond drops any fraction of a second.
			var now = DateTime.Now.ToUniversalTime();
			payConfig.TimeStamp = ((now.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond).ToString();
			payConfig.NonceStr = Senparc.Weixin.MP.Helpers.JSSDKHelper.GetNoncestr();
			payConfig.Package = "prepay_id=" + prepayId;
			// The sign is computed last because it covers the TimeStamp, NonceStr and Package set
			// above. SignType is not set here, so whatever value WxPayConfig holds goes into the
			// signature.
			payConfig.PaySign = CreatWcPayRequestpaySign(payConfig, info);
			return payConfig;
		}

		/// <summary>
		/// 向微信发起订单请求
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		private static ResultBaseTModel<string> PostUnifiedorder(string xml)
		{

			return WebBaseTHelper.HttpClientPost<string>("https://api.mch.weixin.qq.com/pay/unifiedorder", xml);
		}

		/// <summary>
		/// 生成加密字符串h5支付
		/// </summary>
		/// <param name="paymodel"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		string CreatWcPayRequestpaySign(WxPayConfig paymodel, WxPayInfo info)
		{
			// The keys use the client-side camelCase names (appId, timeStamp, nonceStr), not the
			// lowercase names used in the order XML.
			var dict = new Dictionary<object, object>() {
				{"appId",info.Appid},
				{"timeStamp",paymodel.TimeStamp},
				{"nonceStr",paymodel.NonceStr},
				{ "package", paymodel.Package},
				{"signType",paymodel.SignType}
			};
			var stringA = dict.ToOrderString();
			var sign = CreatSign(stringA, info.PayApi);
			return sign;
		}


		/// <summary>
		/// 统一下单创建订单
		/// </summary>
		/// <param name="paymodel"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		string CreatUnifiedorderXml(WxPayModel paymodel, WxPayInfo info)
		{
			var xmlDict = new Dictionary<object, object>
				{
					{ "appid",info.Appid},
					{ "mch_id",info.MchId},
					{ "nonce_str", Senparc.Weixin.MP.Helpers.JSSDKHelper.GetNoncestr()},
					{ "body",paymodel.Body},
					{ "attach",paymodel.Attach},
					{ "out_trade_no",paymodel.OutTradeNo}};
			xmlDict.Add("total_fee", paymodel.TotalFee.ToString());
			xmlDict.Add("spbill_create_ip", paymodel.SpbillCreateIp);
			// Both times use local server time in yyyyMMddHHmmss. PayTime is in hours, so an order
			// placed at 10:00:00 with PayTime 2 expires at 12:00:00.
			xmlDict.Add("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));
			xmlDict.Add("time_expire", DateTime.Now.AddHours(paymodel.PayTime).ToString("yyyyMMddHHmmss"));
			xmlDict.Add("notify_url", info.NotifyUrl);
			xmlDict.Add("trade_type", paymodel.TradeType);
			xmlDict.Add("openid", paymodel.Openid);
			xmlDict.Add("device_info", "WEB");
			// The signature is computed before "sign" is added, so it never covers itself; any
			// field added after this line would be left out of the signature.
			var stringA = xmlDict.ToOrderString();
			var sign = CreatSign(stringA, info.PayApi);
			xmlDict.Add("sign", sign);
			var xml = xmlDict.ToXmlString();
			return xml;
		}
		string CreatSign(string stringA, string PayApi)
		{
			// Appends the merchant key as "&key=..." and uppercases the MD5 hex digest, following
			// the WeChat Pay MD5 signing format.
			var stringSignTemp = stringA + "&key=" + PayApi;
			var sign = SafeSecurityHelper.Md5Encrypt(stringSignTemp).ToUpper();
			return sign;
		}

		public async Task<ResultBaseModel> CheckPayRequestAsync(string xml, WxPayInfo info)
		{
			var result = new ResultBaseModel();
			try
			{
				// The notification is parsed twice: as a dictionary of every field, used for
				// re-signing, and as a typed model for the fields read below.
				var dict = StringHelper.XmlToIDictionary(xml);

				var model = StringHelper.DeserializeXml<WxPayRequestModel>(xml);
				if (model.return_code.ToUpper() != "SUCCESS" || model.result_code != "SUCCESS")
				{
					return result;
				}
				// A trade number that is already recorded returns success at once, before the
				// signature step below. In that case Id is 0 instead of total_fee, so the caller
				// can tell a repeat notification from the first one.
				if (await CheckOutTradeNoAsync(model.out_trade_no))
				{
					result.Success = true;
					result.Code = model.out_trade_no;
					result.Id = 0;
					result.Msg = model.openid;
					return result;
				}

				// sign is removed so that the recomputed signature covers the same fields the
				// sender signed.
				dict.Remove("sign");
				var stringA = dict.ToOrderString();
				var sign = CreatSign(stringA, info.PayApi);
				if (model.sign != sign)
				{
					return result;
				}
				// The trade number is recorded only after the signatures match, so a notification
				// that fails the check never marks a trade as seen.
				await AddOutTradeNoAsync(model.out_trade_no);
				result.Success = true;
				result.Code = model.out_trade_no;
				result.Id = model.total_fee;
				result.Msg = model.openid;
			}
			catch (Exception e)
			{
				// Any parse or cache error is logged with the raw XML and ends in an unsuccessful
				// result.
				_logger.LogError(xml);
				_logger.LogError(e.Message);
			}
			return result;
		}
		private async Task<bool> CheckOutTradeNoAsync(string outTradeNo)
		{
			// Uses the same hash key as AddOutTradeNoAsync; trade numbers are stored as fields
			// within it.
			var key = "WenXinPayService_WeiXinTokenTradeNo";
			return await redisCachesService.HashDayExistsAsync(key, outTradeNo);
		}
		private async Task AddOutTradeNoAsync(string outTradeNo)
		{
			var key = "WenXinPayService_WeiXinTokenTradeNo";
			await redisCachesService.HashDayAddAsync(key, outTradeNo, "0");
		}
	}
}
