using Microsoft.Extensions.DependencyInjection;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using Xunit;

namespace NormeLor.Service.Plugin.Interface.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// 像宿主一样组装服务：日志、缓存与配置服务，再按优先级执行插件的注册函数
        /// </summary>
        private static ServiceProvider Host()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddMemoryCache();
            services.AddSingleton<IRedisCachesService, RedisCachesService>();
            services.AddSingleton<IConfigServerice, ConfigServerice>();
            foreach (var action in new ModuleInitializer().ConfigureServicesActionsByPriorities.OrderBy(a => a.Key))
            {
                action.Value(services);
            }
            return services.BuildServiceProvider();
        }

        [Fact]
        public void LoadsPluginAndReadsShippedSettings()
        {
            using var provider = Host();
            Assert.NotNull(provider.GetRequiredService<INormeLorBaseService>());
            var config = provider.GetRequiredService<INormeLorTokenService>().ReadConfig();
            Assert.Equal("http://127.0.0.1:5080", config.WebSite);
            Assert.Equal("normelor-app", config.AppId);
        }
    }
}
