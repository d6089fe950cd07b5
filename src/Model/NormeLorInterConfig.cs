/*
 * Holds settings loaded from config/NormeLorInterface.json: the site address, credentials, and
 * switches for authorization, caching and logging.
 */
using System.ComponentModel;

namespace NormeLor.Service.Plugin.Interface.Model
{
    public class NormeLorInterConfig
    {
        /// <summary>
        /// When true, token lookup is skipped and a placeholder token is returned.
        /// </summary>
        public bool IsAuthorize { get; set; } = false;

        //配置缓存开关
        public bool IsCache { get; set; } = false;
        [Description("AppId")]
        public string? AppId { get; set; }
        /// <summary>
        /// A non-blank value turns on HMAC signing in both services.
        /// </summary>
        [Description("Appsecret")]
        public string? Appsecret { get; set; }

        public string? WebSite { get; set; }
        public bool IsLogs { get; set; } = false;

        public string TargetDbName { get; set; }
    }
}
