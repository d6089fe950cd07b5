/*
 * Builds a service container with console logging, memory cache and the cache and config services,
 * then runs the plugin's registration actions in ascending priority order. From the built provider
 * it gets a token through INormeLorTokenService and prints it. It then sends one request through
 * INormeLorBaseService.HttpAsync, taking the method, the address and an optional JSON body from
 * the command line.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.Interface;
using NormeLor.Service.Plugin.Interface.Model;
using System.Text.Json;

namespace NormeLor.Example
{
    /// <summary>
    /// 宿主的部分：组装服务并加载插件，取 Token，再按命令行（方法 地址 [JSON]）发一次请求
    /// </summary>
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var services = new ServiceCollection();
            services.AddLogging(builder => builder.AddConsole());
            services.AddMemoryCache();
            services.AddSingleton<IRedisCachesService, RedisCachesService>();
            services.AddSingleton<IConfigServerice, ConfigServerice>();
            // OrderBy is ascending and stable, so keys 10 and 0 run as 0 then 10, and equal keys
            // keep their listed order.
            foreach (var action in new ModuleInitializer().ConfigureServicesActionsByPriorities.OrderBy(a => a.Key))
            {
                action.Value(services);
            }
            using (var provider = services.BuildServiceProvider())
            {
                var token = await provider.GetRequiredService<INormeLorTokenService>().ShowAccessTokenRedisAsync();
                Console.WriteLine("Token: " + token.Serialize());

                // A third argument must be valid JSON, or JsonSerializer throws; without one, post
                // is null.
                object post = args.Length > 2 ? JsonSerializer.Deserialize<JsonElement>(args[2]) : null!;
                // args[0] and args[1] are required. Enum.Parse ignores case here, so "get" and
                // "GET" give the same member, and an unknown name throws ArgumentException.
                var result = await provider.GetRequiredService<INormeLorBaseService>().HttpAsync<object>(Enum.Parse<HttpMethodStatus>(args[0], true), args[1], post, string.Empty);
                Console.WriteLine("Result: " + result.Serialize());
            }
        }
    }
}
