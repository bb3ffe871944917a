// NormeLor.Service.Plugin.Caches 的替身（stub）：宿主的 Redis 缓存，此处以内存缓存代替；值以 JSON 保存并按秒过期。
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Caches
{
	/// <summary>
	/// Redis 缓存服务
	/// </summary>
	public interface IRedisCachesService
	{
		Task<T> StringGetAsync<T>(string key, T defaultValue = default);
		Task StringAddAsync<T>(string key, T value, int seconds);
		Task<bool> HashDayExistsAsync(string key, string field);
		Task HashDayAddAsync(string key, string field, string value);
	}

	/// <summary>
	/// 内存中的 Redis 缓存替身
	/// </summary>
	public class RedisCachesService : IRedisCachesService
	{
		private readonly MemoryCache cache = new MemoryCache(new MemoryCacheOptions());

		public Task<T> StringGetAsync<T>(string key, T defaultValue = default)
		{
			return Task.FromResult(cache.TryGetValue(key, out string json) ? JsonSerializer.Deserialize<T>(json) : defaultValue);
		}

		public Task StringAddAsync<T>(string key, T value, int seconds)
		{
			cache.Set(key, JsonSerializer.Serialize(value), TimeSpan.FromSeconds(seconds));
			return Task.CompletedTask;
		}

		/// <summary>
		/// 当天的哈希：键与今天的日期下的一组字段，当天结束时失效
		/// </summary>
		public Task<bool> HashDayExistsAsync(string key, string field)
		{
			return Task.FromResult(cache.TryGetValue(DayKey(key), out ConcurrentDictionary<string, string> hash) && hash.ContainsKey(field));
		}

		public Task HashDayAddAsync(string key, string field, string value)
		{
			var hash = cache.GetOrCreate(DayKey(key), entry =>
			{
				entry.AbsoluteExpiration = DateTime.Today.AddDays(1);
				return new ConcurrentDictionary<string, string>();
			});
			hash[field] = value;
			return Task.CompletedTask;
		}

		private static string DayKey(string key)
		{
			return key + ":" + DateTime.Today.ToString("yyyy-MM-dd");
		}
	}
}
