// Stand-in for the host's NormeLor cache and config plug-ins, which are not to be had: the interfaces that
// this plug-in calls, and what the host hands in for them (config read from JSON files, a cache on Redis).
using StackExchange.Redis;
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Caches
{
    public interface IRedisCachesService
    {
        Task<T> StringGetAsync<T>(string key, T defaultValue);

        Task<bool> StringAddAsync<T>(string key, T value, int seconds, bool replace);
    }

    /// <summary>
    /// 值以JSON存入Redis，过期时间以秒计
    /// </summary>
    public class RedisCachesService : IRedisCachesService
    {
        private readonly IDatabase database;

        public RedisCachesService(string configuration)
        {
            database = ConnectionMultiplexer.Connect(configuration).GetDatabase();
        }

        public async Task<T> StringGetAsync<T>(string key, T defaultValue)
        {
            RedisValue value = await database.StringGetAsync(key);
            return value.HasValue ? JsonSerializer.Deserialize<T>(value.ToString()) : defaultValue;
        }

        public Task<bool> StringAddAsync<T>(string key, T value, int seconds, bool replace)
        {
            return database.StringSetAsync(key, JsonSerializer.Serialize(value), TimeSpan.FromSeconds(seconds), replace ? When.Always : When.NotExists);
        }
    }
}

namespace NormeLor.Service.Plugin.Config
{
    public interface IConfigServerice
    {
        T ReadConfig<T>(string path);
    }

    /// <summary>
    /// 读取程序目录下的JSON配置文件
    /// </summary>
    public class ConfigServerice : IConfigServerice
    {
        public T ReadConfig<T>(string path)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)));
        }
    }
}
