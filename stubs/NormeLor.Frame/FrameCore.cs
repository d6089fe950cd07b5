// 替身（stand-in）：宿主框架 NormeLor.Frame.Core 的模块基类、服务基类、结果模型与 Serialize()，只含插件调用的成员。
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace NormeLor.Frame.Core.Services
{
    /// <summary>
    /// 服务基类
    /// </summary>
    public abstract class ServiceBase
    {
    }
}

namespace NormeLor.Frame.Core.Modules
{
    /// <summary>
    /// 模块初始化：宿主按优先级执行其中的注册函数
    /// </summary>
    public interface IModuleInitializer
    {
        IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
    }

    public abstract class ModuleInitializerBase : IModuleInitializer
    {
        public abstract IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
    }
}

namespace NormeLor.Frame.Core.Common.Model
{
    /// <summary>
    /// 结果
    /// </summary>
    public class ResultBaseModel
    {
        public bool Success { get; set; }
        public string Msg { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public int Id { get; set; }
    }

    /// <summary>
    /// 带值的结果
    /// </summary>
    public class ResultBaseTModel<T> : ResultBaseModel
    {
        public T? Value { get; set; }
    }
}

namespace NormeLor.Frame.Core.Common.Helper
{
    public static class SerializeExtensions
    {
        /// <summary>
        /// 转为 JSON 文本
        /// </summary>
        public static string Serialize(this object obj)
        {
            return JsonSerializer.Serialize(obj);
        }
    }
}
