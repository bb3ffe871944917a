// NormeLor 框架（NormeLor.Frame.Core）的替身（stub）：字典扩展，微信签名串与 XML。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NormeLor.Frame.Core.Common.Extensions
{
	/// <summary>
	/// 字典扩展
	/// </summary>
	public static class DictionaryExtensions
	{
		/// <summary>
		/// 微信签名串：键按序数排序，k=v 以 &amp; 连接，空值不参与
		/// </summary>
		public static string ToOrderString<TKey, TValue>(this IDictionary<TKey, TValue> dict)
		{
			return string.Join("&", dict
				.Select(item => (Key: item.Key.ToString(), Value: item.Value?.ToString()))
				.Where(item => !string.IsNullOrEmpty(item.Value))
				.OrderBy(item => item.Key, StringComparer.Ordinal)
				.Select(item => item.Key + "=" + item.Value));
		}

		/// <summary>
		/// &lt;xml&gt;&lt;k&gt;v&lt;/k&gt;…&lt;/xml&gt;
		/// </summary>
		public static string ToXmlString<TKey, TValue>(this IDictionary<TKey, TValue> dict)
		{
			return new XElement("xml", dict.Select(item => new XElement(item.Key.ToString(), item.Value))).ToString(SaveOptions.DisableFormatting);
		}
	}
}
