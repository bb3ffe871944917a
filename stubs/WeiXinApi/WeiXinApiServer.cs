// 微信公众号、网页授权、支付服务器及 NormeLor 网页 token 站点的本地替身（stand-in），不是微信服务器：
// 按请求作答，错误为微信的 {"errcode":N,"errmsg":"…"}；统一下单只开单，从不付款。
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WeiXinApi
{
	/// <summary>
	/// 微信服务器替身
	/// </summary>
	public class WeiXinApiServer
	{
		private const int ExpiresIn = 7200;
		private readonly HttpListener listener = new HttpListener();
		private readonly ConcurrentDictionary<string, string> accessTokens = new ConcurrentDictionary<string, string>();
		private readonly ConcurrentDictionary<string, string> oauthTokens = new ConcurrentDictionary<string, string>();
		private readonly ConcurrentDictionary<string, (string Token, DateTime EndTime)> webTokens = new ConcurrentDictionary<string, (string Token, DateTime EndTime)>();
		private readonly ConcurrentDictionary<string, (string TotalFee, string PrepayId)> orders = new ConcurrentDictionary<string, (string TotalFee, string PrepayId)>();

		public WeiXinApiServer(string prefix)
		{
			listener.Prefixes.Add(prefix);
		}

		public void Start()
		{
			listener.Start();
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					var context = await listener.GetContextAsync();
					_ = Task.Run(() => Answer(context));
				}
			});
		}

		private void Answer(HttpListenerContext context)
		{
			var status = 200;
			string answer;
			try
			{
				var query = context.Request.QueryString;
				var body = new StreamReader(context.Request.InputStream).ReadToEnd();
				var path = context.Request.Url.AbsolutePath;
				switch (path)
				{
					case "/cgi-bin/token":
						// WeChat also requires grant_type=client_credential here; this stub
						// ignores grant_type, and the tokens it stores are never checked for
						// expiry.
						answer = AccessToken(query["appid"], query["secret"]);
						break;
					case "/cgi-bin/ticket/getticket":
						// WeChat's getticket needs type jsapi or wx_card; this stub ignores type
						// and accepts any access token it has issued, however old.
						answer = accessTokens.ContainsKey(query["access_token"] ?? "")
							? Json(new { errcode = 0, errmsg = "ok", ticket = NewToken(), expires_in = ExpiresIn })
							: Error(40001, "invalid credential");
						break;
					case "/sns/oauth2/access_token":
						answer = OAuthAccessToken(query["appid"], query["code"]);
						break;
					case "/sns/userinfo":
						answer = UserInfo(query["access_token"], query["openid"]);
						break;
					case "/pay/unifiedorder":
						answer = Unifiedorder(XElement.Parse(body));
						break;
					case "/AccessToken/":
					case "/JsapiTicket/":
					case "/CardTicket/":
						answer = WebToken(path, body);
						status = answer == null ? 400 : 200;
						break;
					default:
						answer = null;
						status = 404;
						break;
				}
			}
			catch (Exception)
			{
				answer = null;
				status = 400;
			}
			var bytes = Encoding.UTF8.GetBytes(answer ?? "");
			context.Response.StatusCode = status;
			context.Response.ContentType = bytes.FirstOrDefault() == '<' ? "text/xml" : "application/json";
			context.Response.OutputStream.Write(bytes);
			context.Response.Close();
		}

		private string AccessToken(string appId, string secret)
		{
			if (!Regex.IsMatch(appId ?? "", "^wx[0-9a-f]{16}$"))
			{
				return Error(40013, "invalid appid");
			}
			if (!Regex.IsMatch(secret ?? "", "^[0-9a-f]{32}$"))
			{
				return Error(40125, "invalid appsecret");
			}
			var token = NewToken();
			accessTokens[token] = appId;
			return Json(new { access_token = token, expires_in = ExpiresIn });
		}

		/// <summary>
		/// 同一 appid 与 code 得到同一 openid；token 记在该 openid 名下
		/// </summary>
		private string OAuthAccessToken(string appId, string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return Error(40029, "invalid code");
			}
			var openid = "o" + Draw(appId + "|" + code)[..27];
			var token = NewToken();
			oauthTokens[token] = openid;
			return Json(new { access_token = token, expires_in = ExpiresIn, openid });
		}

		/// <summary>
		/// 用户资料都由 openid 推出
		/// </summary>
		private string UserInfo(string accessToken, string openid)
		{
			if (!oauthTokens.TryGetValue(accessToken ?? "", out var owner) || owner != openid)
			{
				return Error(40001, "invalid credential");
			}
			var drawn = Draw(openid);
			return Json(new
			{
				openid,
				nickname = "user-" + drawn[..6],
				sex = drawn[0] % 2 + 1,
				province = "province-" + drawn[6..8],
				city = "city-" + drawn[8..10],
				country = "country-" + drawn[10..12],
				headimgurl = "/headimg/" + drawn[..16],
				unionid = "u" + drawn[12..39]
			});
		}

		/// <summary>
		/// 同一商户订单号再下单：金额相同给原 prepay_id，不同则业务失败 OUT_TRADE_NO_USED
		/// </summary>
		private string Unifiedorder(XElement order)
		{
			// WeChat verifies the sign's value and also requires body, nonce_str and
			// spbill_create_ip; this stub only checks that these listed fields are non-empty.
			var missing = new[] { "appid", "mch_id", "out_trade_no", "total_fee", "notify_url", "trade_type", "sign" }
				.FirstOrDefault(name => string.IsNullOrEmpty((string)order.Element(name)));
			if (missing != null)
			{
				return $"<xml><return_code>FAIL</return_code><return_msg>missing {missing}</return_msg></xml>";
			}
			var totalFee = (string)order.Element("total_fee");
			var opened = orders.GetOrAdd((string)order.Element("out_trade_no"), _ => (totalFee, "wx" + NewToken()));
			if (opened.TotalFee != totalFee)
			{
				return "<xml><return_code>SUCCESS</return_code><return_msg>OK</return_msg><result_code>FAIL</result_code><err_code>OUT_TRADE_NO_USED</err_code></xml>";
			}
			return $"<xml><return_code>SUCCESS</return_code><return_msg>OK</return_msg><result_code>SUCCESS</result_code><prepay_id>{opened.PrepayId}</prepay_id></xml>";
		}

		/// <summary>
		/// 网页 token 站点：同一类型在过期前给同一 token；正文须有 Encrypt 与 Sign，否则返回 null（HTTP 400）
		/// </summary>
		private string WebToken(string type, string body)
		{
			var form = body.Split('&').Select(pair => pair.Split('=', 2)).Where(pair => pair.Length == 2 && pair[1] != "").ToDictionary(pair => pair[0], pair => pair[1]);
			if (!form.ContainsKey("Encrypt") || !form.ContainsKey("Sign"))
			{
				return null;
			}
			var web = webTokens.AddOrUpdate(type,
				_ => (NewToken(), DateTime.Now.AddSeconds(ExpiresIn)),
				(_, old) => old.EndTime > DateTime.Now ? old : (NewToken(), DateTime.Now.AddSeconds(ExpiresIn)));
			return Json(new { Token = web.Token, Seconds = (int)(web.EndTime - DateTime.Now).TotalSeconds });
		}

		private static string Error(int code, string message)
		{
			return Json(new { errcode = code, errmsg = message });
		}

		private static string Json(object value)
		{
			return JsonSerializer.Serialize(value);
		}

		private static string NewToken()
		{
			return Guid.NewGuid().ToString("N");
		}

		private static string Draw(string text)
		{
			return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
		}
	}
}
