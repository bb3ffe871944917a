// NormeLor 框架（NormeLor.Frame.Core）的替身（stub）：加密、HTTP、XML/JSON 与配置读取的帮助类。
using NormeLor.Frame.Core.Common.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace NormeLor.Frame.Core.Common.Helper
{
	/// <summary>
	/// 加密帮助类
	/// </summary>
	public static class SafeSecurityHelper
	{
		/// <summary>
		/// UTF-8 文本的 MD5，小写十六进制
		/// </summary>
		public static string Md5Encrypt(string text)
		{
			return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
		}

		/// <summary>
		/// AES-GCM 加密：Base64(12 字节 nonce + 密文 + 16 字节 tag)
		/// </summary>
		internal static string EncryptAesGcm(string text, string key, int keyLength)
		{
			var plain = Encoding.UTF8.GetBytes(text);
			var data = new byte[12 + plain.Length + 16];
			RandomNumberGenerator.Fill(data.AsSpan(0, 12));
			using var aes = new AesGcm(AesKey(key, keyLength), 16);
			aes.Encrypt(data.AsSpan(0, 12), plain, data.AsSpan(12, plain.Length), data.AsSpan(12 + plain.Length));
			return Convert.ToBase64String(data);
		}

		/// <summary>
		/// AES-GCM 解密，无法解密时返回 null
		/// </summary>
		public static string DecryptAesGcm(string cipherText, string key, int keyLength)
		{
			try
			{
				var data = Convert.FromBase64String(cipherText);
				var plain = new byte[data.Length - 28];
				using var aes = new AesGcm(AesKey(key, keyLength), 16);
				aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(12, plain.Length), data.AsSpan(data.Length - 16), plain);
				return Encoding.UTF8.GetString(plain);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// key 的 UTF-8 字节，截断或以 0 补足到 keyLength
		/// </summary>
		private static byte[] AesKey(string key, int keyLength)
		{
			var bytes = Encoding.UTF8.GetBytes(key);
			Array.Resize(ref bytes, keyLength);
			return bytes;
		}
	}

	/// <summary>
	/// 开放传输加密
	/// </summary>
	public static class EncryptServerHelper
	{
		private const int KeyLength = 32;

		public static ReceiptEncryptModel ShowEncrypt(object model, string key)
		{
			var encrypt = SafeSecurityHelper.EncryptAesGcm(JsonSerializer.Serialize(model), key, KeyLength);
			return new ReceiptEncryptModel { Encrypt = encrypt, Sign = SafeSecurityHelper.Md5Encrypt(encrypt + key) };
		}

		/// <summary>
		/// 验签并解密；string 返回解密的 JSON 文本，签名或密钥不对时返回空的 T
		/// </summary>
		public static T ResultEncrypt<T>(ReceiptEncryptModel model, string key)
		{
			var text = model.Sign == SafeSecurityHelper.Md5Encrypt(model.Encrypt + key) ? SafeSecurityHelper.DecryptAesGcm(model.Encrypt, key, KeyLength) : null;
			if (typeof(T) == typeof(string))
			{
				return (T)(object)text;
			}
			return text == null ? Activator.CreateInstance<T>() : JsonSerializer.Deserialize<T>(text, StringHelper.Json);
		}
	}

	/// <summary>
	/// HTTP 请求；设置环境变量 WEBBASE_HOST 时，请求发往该地址，保留路径与查询
	/// </summary>
	public static class WebBaseTHelper
	{
		private static readonly HttpClient client = new HttpClient();

		public static ResultBaseTModel<T> HttpClientGet<T>(string url)
		{
			return Send<T>(new HttpRequestMessage(HttpMethod.Get, Target(url)));
		}

		public static ResultBaseTModel<T> HttpClientPost<T>(string url, string data)
		{
			return Send<T>(new HttpRequestMessage(HttpMethod.Post, Target(url)) { Content = new StringContent(data) });
		}

		private static Uri Target(string url)
		{
			var host = Environment.GetEnvironmentVariable("WEBBASE_HOST");
			if (string.IsNullOrEmpty(host))
			{
				return new Uri(url);
			}
			var to = new Uri(host);
			return new UriBuilder(url) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
		}

		private static ResultBaseTModel<T> Send<T>(HttpRequestMessage request)
		{
			var result = new ResultBaseTModel<T>();
			try
			{
				using var response = client.Send(request);
				if (!response.IsSuccessStatusCode)
				{
					result.Code = ((int)response.StatusCode).ToString();
					result.Msg = response.ReasonPhrase;
					return result;
				}
				var body = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
				result.Value = typeof(T) == typeof(string) ? (T)(object)body : JsonSerializer.Deserialize<T>(body, StringHelper.Json);
				result.Success = true;
			}
			catch (Exception e)
			{
				result.Msg = e.Message;
			}
			return result;
		}
	}

	/// <summary>
	/// XML 与 JSON
	/// </summary>
	public static class StringHelper
	{
		internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

		/// <summary>
		/// 微信 &lt;xml&gt; 的元素按名读入 T 的属性，无法读取时返回 null
		/// </summary>
		public static T DeserializeXml<T>(string xml) where T : class, new()
		{
			try
			{
				var model = new T();
				foreach (var item in XmlToIDictionary(xml))
				{
					var property = typeof(T).GetProperty(item.Key);
					property?.SetValue(model, Convert.ChangeType(item.Value, property.PropertyType));
				}
				return model;
			}
			catch
			{
				return null;
			}
		}

		public static IDictionary<string, string> XmlToIDictionary(string xml)
		{
			return XElement.Parse(xml).Elements().ToDictionary(element => element.Name.LocalName, element => element.Value);
		}

		public static string Serialize(object value)
		{
			return JsonSerializer.Serialize(value);
		}
	}

	/// <summary>
	/// 读取应用目录下的 JSON 配置文件，文件不存在时抛出异常
	/// </summary>
	public class ConfigHelper
	{
		public T Reader<T>(string path)
		{
			return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)), StringHelper.Json);
		}
	}
}
