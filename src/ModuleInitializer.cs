/*
 * Registers the token service and the HTTP base service for dependency injection through the
 * framework's module initializer, at priority 20800.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Modules;
using NormeLor.Service.Plugin.Interface.Implementation;

namespace NormeLor.Service.Plugin.Interface
{
    public class ModuleInitializer : ModuleInitializerBase, IModuleInitializer
    {
        public override IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities => new Dictionary<int, Action<IServiceCollection>>
        {
            {  20800,AddCoreServices },
        };

        /// <summary>
        /// 启动时就需要函数初始化
        /// </summary>
        /// <param name="services"></param>
        private void AddCoreServices(IServiceCollection services)
        {
            // Both are transient, so each resolution creates a new token service that reads the
            // JSON configuration again.
            services.AddTransient<INormeLorTokenService, NormeLorTokenService>();
            services.AddTransient<INormeLorBaseService, NormeLorBaseService>();
        }
    }
}
