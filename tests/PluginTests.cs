/*
 * Starts the local interface server once per test class through ServerFixture, using the address
 * and credentials read from config/NormeLorInterface.json. Each test then builds its own provider
 * the same way example/Program.cs does. The tests check four things: the plugin registers its
 * services and reads the shipped settings; token requests either succeed or carry back the
 * server's refusal text; the cached token is reused; and every HttpMethodStatus value is answered
 * successfully, with the server echoing the request.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NormeLor.InterfaceServer;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.Interface.Model;
using System.Text.Json;
using Xunit;

namespace NormeLor.Service.Plugin.Interface.Tests
{
    /// <summary>
    /// 在配置的 WebSite 上，以配置的 AppId 与 Appsecret 启动接口 API 的替身
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly WebApplication server;

        /// <summary>
        /// xUnit builds this once for all PluginTests tests through IClassFixture and disposes it
        /// after the last one. The constructor cannot await, so it blocks until the server is
        /// listening.
        /// </summary>
        public ServerFixture()
        {
            var config = new ConfigServerice().ReadConfig<NormeLorInterConfig>("config/NormeLorInterface.json");
            // WebApplication.CreateBuilder reads "--key value" pairs from args into configuration,
            // which is how the server gets its urls, AppId and Appsecret.
            server = InterfaceServerApp.Build(new[] { "--urls", config.WebSite!, "--AppId", config.AppId!, "--Appsecret", config.Appsecret! });
            server.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            server.StopAsync().GetAwaiter().GetResult();
        }
    }

    public class PluginTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// 像宿主一样组装服务：日志、缓存与配置服务，再按优先级执行插件的注册函数
        /// </summary>
        private static ServiceProvider Host()
        {
            var services = new ServiceCollection();
            // No logging provider is added, so unlike example/Program.cs nothing is written to the
            // console.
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
            // These literals must match the shipped JSON. The same address is the one the fixture
            // binds the server to.
            Assert.Equal("http://127.0.0.1:5080", config.WebSite);
            Assert.Equal("normelor-app", config.AppId);
        }

        [Fact]
        public async Task ShowAccessTokenGivesTokenOrServersReason()
        {
            using var provider = Host();
            var tokenService = provider.GetRequiredService<INormeLorTokenService>();
            var config = tokenService.ReadConfig();
            var token = tokenService.ShowAccessToken(config.AppId!, config.Appsecret!);
            Assert.True(token.Success, token.Msg);
            // token.Code is passed on as the token. The server accepts it only if it issued it
            // within the last 7200 seconds.
            var call = await provider.GetRequiredService<INormeLorBaseService>().HttpAsync<JsonElement>(HttpMethodStatus.Get, "/api/Orders", null!, token.Code);
            Assert.True(call.Success, call.Msg);

            // 签名被拒时不降级为查询字符串（Appsecret 不进 URL），签名的拒绝理由带回 Msg
            var refused = tokenService.ShowAccessToken(config.AppId!, "wrong-secret");
            Assert.False(refused.Success);
            Assert.Equal("I-Sign is wrong", refused.Msg);

            // 未配置 Appsecret 时用查询字符串模式
            Assert.Equal("AppId or Appsecret is wrong", tokenService.ShowAccessToken(config.AppId!, string.Empty).Msg);
        }

        [Fact]
        public async Task ShowAccessTokenRedisAsyncAnswersFromCacheOrIsAuthorize()
        {
            using var provider = Host();
            var tokenService = provider.GetRequiredService<INormeLorTokenService>();
            var config = tokenService.ReadConfig();
            var first = await tokenService.ShowAccessTokenRedisAsync();
            Assert.True(first.Success, first.Msg);
            // The second call must return the same Code, so it is answered from the cache of this
            // provider.
            Assert.Equal(first.Code, (await tokenService.ShowAccessTokenRedisAsync()).Code);
            // The server makes a fresh random token for each Show request, so a direct call
            // differs. This shows that the equality above did not come from the server.
            Assert.NotEqual(first.Code, tokenService.ShowAccessToken(config.AppId!, config.Appsecret!).Code);

            // This changes the object ReadConfig returned. The next assertions expect
            // ShowAccessTokenRedisAsync to see the change.
            config.IsAuthorize = true;
            var authorized = await tokenService.ShowAccessTokenRedisAsync();
            // The server accepts the literal IsAuthorize in I-Token only on a request that carries
            // I-Sign.
            Assert.Equal("IsAuthorize", authorized.Code);
            Assert.Equal(120, authorized.Id);
        }

        [Fact]
        public async Task HttpAsyncSendsEachVerbSignedWithToken()
        {
            using var provider = Host();
            var baseService = provider.GetRequiredService<INormeLorBaseService>();
            foreach (var method in Enum.GetValues<HttpMethodStatus>())
            {
                // An empty token gives 401 from the server unless the request carries some valid
                // token or a signed IsAuthorize. Success therefore means HttpAsync supplied one
                // itself.
                var result = await baseService.HttpAsync<JsonElement>(method, "/api/Orders", new { Id = 1 }, string.Empty);
                Assert.True(result.Success, result.Msg);
                var data = result.Value.GetProperty("Data");
                // The server echoes request.Method in upper case, so Get must come back as "GET".
                Assert.Equal(method.ToString().ToUpper(), data.GetProperty("Method").GetString());
                Assert.Equal("/api/Orders", data.GetProperty("Path").GetString());
                // The server sends Body as JSON null when the request body was empty. GET is
                // therefore expected to send no body, and every other verb sends {"Id":1}.
                Assert.Equal(method == HttpMethodStatus.Get ? "null" : "{\"Id\":1}", data.GetProperty("Body").GetRawText());
            }

            // The server never issued this token, so the call is expected to be refused.
            var refused = await baseService.HttpAsync<JsonElement>(HttpMethodStatus.Get, "/api/Orders", null!, "never-issued");
            Assert.False(refused.Success);
        }
    }
}
