/*
 * Drives the plugin's token, JS-SDK, payment and user-info services against the local WeChat
 * server that WeiXinFixture starts. Every test in the class shares the fixture and its one service
 * provider, so cached tokens and seen notifications persist between tests; most tests therefore
 * use NewAppId or NewNo. Expected signatures and ciphers are rebuilt here with SHA-1, MD5 and
 * AES-GCM, so a change to a signing string, key or byte layout shows up as a mismatch.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Examples.Host;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Plugin.Models.WeiXin;
using NormeLor.Service.Plugin.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace NormeLor.Service.Plugin.WeiXin.Mp.Tests
{
	public class WeiXinMpTests : IClassFixture<WeiXinFixture>
	{
		/// <summary>
		/// Accepted app secret; another, such as not-a-secret, is answered with invalid appsecret.
		/// </summary>
		private const string Secret = "0123456789abcdef0123456789abcdef";
		/// <summary>
		/// Pay signing key: it is payInfo.PayApi and the &amp;key= suffix of the tests' MD5
		/// strings.
		/// </summary>
		private const string PayKey = "192006250b4c09247ec02edce69f6a2d";
		private const string Url = "https://example.com/page?id=1";
		private readonly IWeiXinTokenService token;
		private readonly IWeiXinJsSdkService jsSdk;
		private readonly IWeiXinPayService pay;
		private readonly IWeiXinUserInfoService user;
		/// <summary>
		/// Tests compare against these keys and AuthorizeLoginUrl, so the services must read the
		/// same values.
		/// </summary>
		private readonly WeiXinUserInfoConfig config = new ConfigServerice().ReadConfig<WeiXinUserInfoConfig>("config/WeiXinMp.json");
		/// <summary>
		/// xUnit builds a new instance per test, so changing NotifyUrl in one test reaches no
		/// other.
		/// </summary>
		private readonly WxPayInfo payInfo = new WxPayInfo { Appid = NewAppId(), MchId = "1900000109", PayApi = PayKey, NotifyUrl = "https://example.com/notify" };

		public WeiXinMpTests(WeiXinFixture fixture)
		{
			token = fixture.Services.GetRequiredService<IWeiXinTokenService>();
			jsSdk = fixture.Services.GetRequiredService<IWeiXinJsSdkService>();
			pay = fixture.Services.GetRequiredService<IWeiXinPayService>();
			user = fixture.Services.GetRequiredService<IWeiXinUserInfoService>();
		}

		[Fact]
		public async Task AccessTokenIsCachedRefusedOrTakenFromTheWebTokenSite()
		{
			// A fresh app id keeps the first call off another test's cached token; the repeat must
			// return the same token.
			var appId = NewAppId();
			var first = await token.ShowAccessTokenRedisAsync(appId, Secret);
			Assert.True(first.Success);
			Assert.NotEmpty(first.Code);
			Assert.Equal(first.Code, (await token.ShowAccessTokenRedisAsync(appId, Secret)).Code);
			// A second fresh id keeps appId's cached token from masking the refusal.
			var refused = await token.ShowAccessTokenRedisAsync(NewAppId(), "not-a-secret");
			Assert.False(refused.Success);
			Assert.Equal("invalid appsecret", refused.Msg);
			var site = await token.ShowAccessTokenRedisAsync();
			Assert.True(site.Success);
			Assert.NotEmpty(site.Code);
		}

		[Fact]
		public async Task TicketsNeedAnIssuedAccessToken()
		{
			var accessToken = (await token.ShowAccessTokenRedisAsync(NewAppId(), Secret)).Code;
			// Both ticket methods fit Func<string, ResultBaseModel>, so one loop runs the same
			// checks on each.
			foreach (var show in new Func<string, ResultBaseModel>[] { token.ShowJsapiTicket, token.ShowCardTicket })
			{
				var ticket = show(accessToken);
				Assert.True(ticket.Success);
				Assert.NotEmpty(ticket.Code);
				var unknown = show("unknown-token");
				Assert.False(unknown.Success);
				Assert.Equal("invalid credential", unknown.Msg);
			}
		}

		[Fact]
		public async Task WebTokenIsCachedUntilItsEndTime()
		{
			// EndTime is checked against local DateTime.Now; a second call before it must return
			// the same Token.
			var web = await token.ShowWebTokenCacheAsync(WebTokenType.JsapiTicket);
			Assert.True(web.Success);
			Assert.NotEmpty(web.Token);
			Assert.True(web.EndTime > DateTime.Now);
			Assert.Equal(web.Token, (await token.ShowWebTokenCacheAsync(WebTokenType.JsapiTicket)).Token);
		}

		[Fact]
		public async Task JsSdkSignsTheCanonicalString()
		{
			var sdk = await jsSdk.ShowJsSdkAsync(Url, "ticket-1");
			Assert.True(sdk.Succes);
			Assert.Equal(Sha1($"jsapi_ticket=ticket-1&noncestr={sdk.NonceStr}&timestamp={sdk.Timestamp}&url={Url}"), sdk.Signature);
			// Default list: six names, each in single quotes, comma-joined without spaces; a given
			// list replaces it.
			Assert.Equal("'onMenuShareTimeline','onMenuShareAppMessage','onMenuShareQQ','onMenuShareWeibo','scanQRCode','closeWindow'", sdk.JsApiList);
			Assert.Equal("'chooseImage','getLocation'", (await jsSdk.ShowJsSdkAsync(Url, new List<string> { "chooseImage", "getLocation" }, "ticket-1")).JsApiList);
			// An empty ticket makes the signature use the JsapiTicket web token, which matches
			// here only because it stays cached until EndTime.
			var site = await jsSdk.ShowJsSdkAsync(Url, "");
			var ticket = (await token.ShowWebTokenCacheAsync(WebTokenType.JsapiTicket)).Token;
			Assert.Equal(Sha1($"jsapi_ticket={ticket}&noncestr={site.NonceStr}&timestamp={site.Timestamp}&url={Url}"), site.Signature);
		}

		[Fact]
		public void UnifiedorderGivesThePrepayId()
		{
			var order = new WxPayModel { OutTradeNo = NewNo(), TotalFee = 100, Openid = "o-payer", TradeType = "JSAPI" };
			var opened = pay.CreatUnifiedorder(order, payInfo);
			Assert.True(opened.Success);
			Assert.StartsWith("wx", opened.Code);
			// The same OutTradeNo with another amount must be refused.
			order.TotalFee = 200;
			Assert.False(pay.CreatUnifiedorder(order, payInfo).Success);
			// An empty NotifyUrl must make the order fail too.
			payInfo.NotifyUrl = "";
			Assert.False(pay.CreatUnifiedorder(order, payInfo).Success);
		}

		[Fact]
		public void PayConfigIsSignedWithTheKey()
		{
			var payConfig = pay.ShowPayConfig("wx-prepay", payInfo);
			Assert.Equal("prepay_id=wx-prepay", payConfig.Package);
			Assert.Equal("MD5", payConfig.SignType);
			// Keys in ASCII order as k=v joined by &, then &key= and the pay key, as uppercase
			// MD5: appId=…&nonceStr=N&package=prepay_id=wx-prepay&signType=MD5&timeStamp=T&key=….
			var signed = $"appId={payInfo.Appid}&nonceStr={payConfig.NonceStr}&package=prepay_id=wx-prepay&signType=MD5&timeStamp={payConfig.TimeStamp}";
			Assert.Equal(Md5(signed + "&key=" + PayKey), payConfig.PaySign);
		}

		[Fact]
		public async Task PayNotificationIsCheckedOnce()
		{
			var no = NewNo();
			// A first valid notification reports out_trade_no as Code, total_fee 100 as Id and
			// openid as Msg.
			var paid = await pay.CheckPayRequestAsync(Notification("SUCCESS", "SUCCESS", no, null), payInfo);
			Assert.True(paid.Success);
			Assert.Equal(no, paid.Code);
			Assert.Equal(100, paid.Id);
			Assert.Equal("o-payer", paid.Msg);
			// Repeating the same out_trade_no still succeeds but reports Id 0.
			var again = await pay.CheckPayRequestAsync(Notification("SUCCESS", "SUCCESS", no, null), payInfo);
			Assert.True(again.Success);
			Assert.Equal(0, again.Id);
			// Each failing case uses a fresh number, so only the wrong sign or a FAIL code
			// explains the refusal.
			Assert.False((await pay.CheckPayRequestAsync(Notification("SUCCESS", "SUCCESS", NewNo(), "WRONG"), payInfo)).Success);
			Assert.False((await pay.CheckPayRequestAsync(Notification("FAIL", "SUCCESS", NewNo(), null), payInfo)).Success);
			Assert.False((await pay.CheckPayRequestAsync(Notification("SUCCESS", "FAIL", NewNo(), null), payInfo)).Success);
		}

		[Fact]
		public void EncryptedUserInfoAndOpenIdComeBack()
		{
			// ShowEncrypt wraps the profile as JSON under InfoEncrypt; DecryptUserInfo must
			// restore its fields.
			var info = user.DecryptUserInfo(EncryptServerHelper.ShowEncrypt(new WxUserInfo { OpenId = "o-info", Nickname = "nick" }, config.InfoEncrypt));
			Assert.True(info.Success);
			Assert.Equal("o-info", info.OpenId);
			Assert.Equal("nick", info.Nickname);
			// Open id key: today's local date as yyyy-MM-dd, then OpenidEncrypt.
			var dayKey = DateTime.Now.Date.ToString("yyyy-MM-dd") + config.OpenidEncrypt;
			// With the second argument true the dated key decrypts; at its default the same
			// payload fails.
			var openId = user.DecryptOpenId(EncryptServerHelper.ShowEncrypt("o-open", dayKey), true);
			Assert.True(openId.Success);
			Assert.Equal("o-open", openId.OpenId);
			Assert.False(user.DecryptOpenId(EncryptServerHelper.ShowEncrypt("o-open", dayKey)).Success);
			// Without a Sign it fails, and OpenId carries AuthorizeLoginUrl.
			var unsigned = user.DecryptOpenId(new ReceiptEncryptModel { Encrypt = "o-open" });
			Assert.False(unsigned.Success);
			Assert.Equal(config.AuthorizeLoginUrl, unsigned.OpenId);
		}

		[Fact]
		public void AesOpenIdIsSplitFromItsDate()
		{
			var day = DateTime.Now.Date.ToString("yyyy-MM-dd");
			// With true the plaintext splits at |: o-aes|<day> gives OpenId o-aes and the day in
			// Msg.
			var split = user.DecryptAesOpenId(Aes("o-aes|" + day), true);
			Assert.True(split.Success);
			Assert.Equal("o-aes", split.OpenId);
			Assert.Equal(day, split.Msg);
			var whole = user.DecryptAesOpenId(Aes("o-aes|" + day));
			Assert.True(whole.Success);
			Assert.Equal("o-aes|" + day, whole.OpenId);
			// With the flag, text lacking |<date> fails with this exact message.
			var undated = user.DecryptAesOpenId(Aes("o-aes"), true);
			Assert.False(undated.Success);
			Assert.Equal("解密后的字符串格式不正确，无法提取 OpenId 和日期信息。", undated.Msg);
			Assert.Equal(config.AuthorizeLoginUrl, user.DecryptAesOpenId("not-a-cipher").OpenId);
		}

		[Fact]
		public void AuthorizeUrlCarriesAppIdRedirectAndScope()
		{
			// The redirect is inserted as given, unencoded, and #wechat_redirect ends the URL.
			Assert.Equal("https://open.weixin.qq.com/connect/oauth2/authorize?appid=wx-app&redirect_uri=https://example.com/back&response_type=code&scope=snsapi_userinfo#wechat_redirect",
				user.OauthAuthorizeUrl("https://example.com/back", "wx-app", "snsapi_userinfo"));
			// An empty redirect leaves the literal {0} placeholder behind.
			Assert.Contains("&redirect_uri={0}&", user.OauthAuthorizeUrl("", "wx-app"));
		}

		[Fact]
		public void OauthCodeGivesTheUser()
		{
			// One code must give the same OpenId from both calls; an empty code is refused.
			var appId = NewAppId();
			var openId = user.OauthOpenId(appId, Secret, "code-1");
			Assert.True(openId.Success);
			var info = user.OauthUserInfo(appId, Secret, "code-1");
			Assert.True(info.Success);
			Assert.Equal(openId.OpenId, info.OpenId);
			Assert.NotEmpty(info.Nickname);
			var refused = user.OauthOpenId(appId, Secret, "");
			Assert.False(refused.Success);
			Assert.Equal("invalid code", refused.Msg);
			Assert.False(user.OauthUserInfo(appId, Secret, "").Success);
		}

		[Fact]
		public void AuthorizeConfigGivesTheConfiguredIdentity()
		{
			using var services = Program.BuildServices(new AuthorizeConfig());
			var authorized = services.GetRequiredService<IWeiXinUserInfoService>();
			// Even null input yields the configured AuthorizeOpenId, and OauthAuthorizeUrl below
			// returns the redirect unchanged.
			Assert.Equal("o-configured", authorized.DecryptUserInfo(null).OpenId);
			Assert.Equal("o-configured", authorized.DecryptOpenId(null).OpenId);
			Assert.True(authorized.DecryptAesOpenId(null).Success);
			Assert.Equal("https://example.com/back", authorized.OauthAuthorizeUrl("https://example.com/back", "wx-app"));
		}

		private class AuthorizeConfig : IConfigServerice
		{
			/// <summary>
			/// One config for every path and T; a T it cannot be cast to throws
			/// InvalidCastException.
			/// </summary>
			public T ReadConfig<T>(string path)
			{
				return (T)(object)new WeiXinUserInfoConfig { IsAuthorize = true, AuthorizeOpenId = "o-configured" };
			}
		}

		/// <summary>
		/// Fields go in ordinal order, each value in CDATA, then sign. A null sign becomes the
		/// uppercase MD5 of
		/// appid=wx-app&amp;nonce_str=n1&amp;…&amp;return_code=…&amp;total_fee=100&amp;key=PayKey,
		/// so the FAIL cases are validly signed and fail on their codes alone.
		/// </summary>
		private static string Notification(string returnCode, string resultCode, string outTradeNo, string sign)
		{
			var fields = new SortedDictionary<string, string>(StringComparer.Ordinal)
			{
				["appid"] = "wx-app", ["nonce_str"] = "n1", ["openid"] = "o-payer", ["out_trade_no"] = outTradeNo, ["result_code"] = resultCode, ["return_code"] = returnCode, ["total_fee"] = "100"
			};
			sign ??= Md5(string.Join("&", fields.Select(field => field.Key + "=" + field.Value)) + "&key=" + PayKey);
			return "<xml>" + string.Concat(fields.Select(field => $"<{field.Key}><![CDATA[{field.Value}]]></{field.Key}>")) + $"<sign>{sign}</sign></xml>";
		}

		/// <summary>
		/// Base64 of 12-byte nonce, cipher and 16-byte tag; o-aes, 5 bytes, gives 33 bytes.
		/// </summary>
		private string Aes(string text)
		{
			var plain = Encoding.UTF8.GetBytes(text);
			var data = new byte[28 + plain.Length];
			RandomNumberGenerator.Fill(data.AsSpan(0, 12));
			// OpenidEncrypt padded with NUL or cut to 24 characters; if ASCII that is a 24-byte
			// AES-192 key, not EncryptServerHelper's 32.
			using var aes = new AesGcm(Encoding.UTF8.GetBytes(config.OpenidEncrypt.PadRight(24, '\0')[..24]), 16);
			aes.Encrypt(data.AsSpan(0, 12), plain, data.AsSpan(12, plain.Length), data.AsSpan(12 + plain.Length));
			return Convert.ToBase64String(data);
		}

		/// <summary>
		/// Uppercase hex, unlike SafeSecurityHelper.Md5Encrypt, as the pay signatures are compared.
		/// </summary>
		private static string Md5(string text)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
		}

		private static string Sha1(string text)
		{
			return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
		}

		/// <summary>
		/// wx plus 16 hex digits, new on each call, so no test meets another's cached token.
		/// </summary>
		private static string NewAppId()
		{
			return "wx" + Guid.NewGuid().ToString("N")[..16];
		}

		private static string NewNo()
		{
			return Guid.NewGuid().ToString("N");
		}
	}
}
