/*
 * Builds the settings a web page needs to call the WeChat JS-SDK. It combines the app id and debug
 * flag from a JSON config file with a fresh nonce, a timestamp, a signature over the page URL and
 * the list of allowed APIs. When the caller passes no ticket, the jsapi ticket comes from
 * IWeiXinTokenService's cached web token, so that service must be registered and configured. The
 * short overload supplies a fixed default API list and hands off to the full one.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Services;
using NormeLor.Plugin.Models.WeiXin;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using Senparc.Weixin.MP.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Mp.Implementation
{
    public class WeiXinJsSdkService : ServiceBase, IWeiXinJsSdkService
    {
        /// <summary>
        /// Read once per instance in the constructor; if the file cannot be read, it stays a
        /// default WeiXinJsSdkConfig.
        /// </summary>
        readonly WeiXinJsSdkConfig Config;

        readonly IRedisCachesService redisCachesService;
        readonly IWeiXinTokenService weiXinTokenService;

        private readonly ILogger _logger;

        public WeiXinJsSdkService(ILoggerFactory loggerFactory,
            IRedisCachesService _redisCachesService,
            IWeiXinTokenService _weiXinTokenService
            )
        {
            redisCachesService = _redisCachesService;
            _logger = loggerFactory.CreateLogger<WeiXinJsSdkService>();


            weiXinTokenService = _weiXinTokenService;

            Config = ReadConfig();

        }
        WeiXinJsSdkConfig ReadConfig()
        {
            var url = "config/WeiXinMpJsSdk.json";
            var helper = new ConfigHelper();
            var config = new WeiXinJsSdkConfig();
            // Any read or parse failure is swallowed, so a missing or broken file gives default
            // values instead of an exception.
            try
            {
                config = helper.Reader<WeiXinJsSdkConfig>(url);
            }
            catch
            {

            }
            return config;
        }

        public async Task<WxInfoJsSdk> ShowJsSdkAsync(string url, string jsapiTicket)
        {
            return await ShowJsSdkAsync(url, new List<string>() {
                "onMenuShareTimeline",
                "onMenuShareAppMessage",
                "onMenuShareQQ",
                "onMenuShareWeibo",
                "scanQRCode",
                "closeWindow"
            }, jsapiTicket);
        }

        /// <summary>
        /// JS-SDK
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsApiList"></param>
        /// <param name="jsapiTicket"></param>
        /// <returns></returns>
        public async Task<WxInfoJsSdk> ShowJsSdkAsync(string url, IList<string> jsApiList, string jsapiTicket)
        {
            var result = new WxInfoJsSdk() { Debug = Config.Debug, AppId = Config.AppId };
            if (string.IsNullOrEmpty(jsapiTicket))
            {
                var weiXinWebToken = await weiXinTokenService.ShowWebTokenCacheAsync(WebTokenType.JsapiTicket);
                // On failure the result keeps Succes false and carries only Debug and AppId, with
                // no nonce, timestamp or signature.
                if (!weiXinWebToken.Success)
                {
                    return result;
                }
                jsapiTicket = weiXinWebToken.Token;
            }
            result.NonceStr = JSSDKHelper.GetNoncestr();
            result.Timestamp = JSSDKHelper.GetTimestamp();
            // The signature binds ticket, nonce, timestamp and url, so url must be the exact page
            // address the client configures with. The same NonceStr and Timestamp must also reach
            // the page unchanged.
            result.Signature = JSSDKHelper.GetSignature(jsapiTicket, result.NonceStr, result.Timestamp, url);

            var js = new StringBuilder();

            // Builds a quoted, comma-separated list: ["scanQRCode","closeWindow"] gives
            // 'scanQRCode','closeWindow', and an empty list gives an empty string.
            foreach (var item in jsApiList)
            {
                if (js.Length > 0)
                {
                    js.Append(",");
                }
                js.AppendFormat("'{0}'", item);
            }

            result.JsApiList = js.ToString();
            result.Succes = true;
            return result;
        }
    }
}
