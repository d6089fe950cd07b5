// 替身（stand-in）：兄弟插件 NormeLor.Service.Plugin.Caches（交给 IMemoryCache）与 .Config（读 JSON 文件）的服务，
// 以及模型 NormeLor.Plugin.Models 的 Token 应答；只含插件调用的成员。
using Microsoft.Extensions.Caching.Memory;
using NormeLor.Frame.Core.Common.Helper;
using System.Text.Json;

namespace NormeLor.Service.Plugin.Caches
{
    public enum OpenCacheName
    {
        ShowNormeLorTokenAccessToken,
    }

    public interface IRedisCachesService
    {
        Task<T?> StringGetAsync<T>(string key);
        Task StringAddAsync(string key, object value, int seconds);
    }

    /// <summary>
    /// 缓存：值以 JSON 文本保存指定秒数
    /// </summary>
    public class RedisCachesService : IRedisCachesService
    {
        private readonly IMemoryCache memoryCache;

        public RedisCachesService(IMemoryCache _memoryCache)
        {
            memoryCache = _memoryCache;
        }

        public Task<T?> StringGetAsync<T>(string key)
        {
            return Task.FromResult(memoryCache.TryGetValue(key, out string? json) ? JsonSerializer.Deserialize<T>(json!) : default);
        }

        public Task StringAddAsync(string key, object value, int seconds)
        {
            memoryCache.Set(key, value.Serialize(), TimeSpan.FromSeconds(seconds));
            return Task.CompletedTask;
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
    /// 读程序目录下的 JSON 配置文件
    /// </summary>
    public class ConfigServerice : IConfigServerice
    {
        public T ReadConfig<T>(string path)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)))!;
        }
    }
}

namespace NormeLor.Plugin.Models.NormeLor
{
    /// <summary>
    /// Token 接口的应答
    /// </summary>
    public class NormeLorTokenReqly
    {
        public bool Success { get; set; }
        public string? Msg { get; set; }
        public NormeLorTokenData? Data { get; set; }
    }

    public class NormeLorTokenData
    {
        public string? access_token { get; set; }
        public int expires_in { get; set; }
    }
}
