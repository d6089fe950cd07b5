/*
 * Obtains access tokens for the configured site and caches them in Redis. With no arguments,
 * ShowAccessTokenRedisAsync returns a fixed placeholder when IsAuthorize is set; otherwise it
 * delegates with the configured AppId and Appsecret. The overload looks up a cache entry per AppId
 * and, on a miss, calls AccessToken synchronously and stores successful results. AccessToken uses
 * signed headers when an Appsecret is present and otherwise sends the credentials in the query
 * string. The configuration is loaded once in the constructor and shared through ReadConfig.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.Interface.Model;
using NormeLor.Plugin.Models.NormeLor;
using System.Security.Cryptography;
using System.Text;

namespace NormeLor.Service.Plugin.Interface.Implementation
{
    /// <summary>
    /// Token
    /// </summary>
    public class NormeLorTokenService : Frame.Core.Services.ServiceBase, INormeLorTokenService
    {

        private readonly NormeLorInterConfig Config;
        private readonly IRedisCachesService redisCachesService;
        private readonly IConfigServerice configServerice;
        private readonly ILogger _logger;

        public NormeLorTokenService(ILoggerFactory loggerFactory, IRedisCachesService _redisCachesService, IConfigServerice _configServerice)
        {
            redisCachesService = _redisCachesService;
            _logger = loggerFactory.CreateLogger<INormeLorTokenService>();
            configServerice = _configServerice;
            // Config is readonly and unset at this point, so the JSON file is always read during
            // construction, and each instance loads its own copy.
            if (Config == null)
            {
                Config = configServerice.ReadConfig<NormeLorInterConfig>("config/NormeLorInterface.json");
            }
        }

        /// <summary>
        /// Returns the object loaded at construction; NormeLorBaseService keeps it for its own
        /// lifetime.
        /// </summary>
        public NormeLorInterConfig ReadConfig()
        {
            return Config;
        }

        /// <summary>
        /// 获取Token
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBaseModel> ShowAccessTokenRedisAsync()
        {
            ResultBaseModel result = new ResultBaseModel();

            var config = ReadConfig();

            // With authorization disabled, a successful result with placeholder Code "IsAuthorize"
            // and Id 120 is returned without contacting the server or the cache.
            if (config.IsAuthorize)
            {
                result.Success = true;
                result.Msg = "config.IsAuthorize";
                result.Code = "IsAuthorize";
                result.Id = 120;
                return result;
            }
            else
            {
                // A null AppId or Appsecret becomes an empty string, and an empty Appsecret
                // selects the query-string mode in AccessToken.
                return await ShowAccessTokenRedisAsync(config.AppId ?? string.Empty, config.Appsecret ?? string.Empty);
            }
        }

        public async Task<ResultBaseModel> ShowAccessTokenRedisAsync(string AppId = "", string Appsecret = "")
        {

            OpenCacheName redisKey = OpenCacheName.ShowNormeLorTokenAccessToken;

            // The AppId is part of the key, so tokens for different applications are cached apart,
            // e.g. AppId "a1" gives "ShowNormeLorTokenAccessToken-a1".
            var key = redisKey.ToString() + "-" + AppId;

            var result = await redisCachesService.StringGetAsync<ResultBaseModel>(key);
            if (result == null)
            {
                result = ShowAccessToken(AppId, Appsecret);
                // Only successful results are cached; a failure is returned and the next call asks
                // the server again.
                if (result.Success)
                {
                    // The expiry passed is the reported lifetime minus 5, e.g. 7200 gives 7195,
                    // keeping a small margin below the token's own lifetime.
                    await redisCachesService.StringAddAsync(key, result, result.Id - 5);
                }
            }
            return result;
        }

        /// <summary>
        /// Synchronous entry point that bypasses the cache and always calls the token endpoint.
        /// </summary>
        public ResultBaseModel ShowAccessToken(string AppId = "", string Appsecret = "")
        {
            return AccessToken(AppId, Appsecret);
        }

        /// <summary>
        /// On success, Code holds the access token, Id its lifetime and Msg the local expiry time.
        /// On failure, Success stays false and Msg carries the reason.
        /// </summary>
        private ResultBaseModel AccessToken(string AppId, string Appsecret)
        {
            ResultBaseModel result = new ResultBaseModel();

            string baseUrl = Config.WebSite?.TrimEnd('/') ?? string.Empty;

            // 优先尝试 HMAC-SHA256 签名安全模式 (请求头传 I-AppId/I-Timestamp/I-Nonce/I-Sign)
            if (!string.IsNullOrWhiteSpace(Appsecret))
            {
                try
                {
                    string secureUrl = $"{baseUrl}/api/Token/Show";
                    string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                    string nonce = Guid.NewGuid().ToString("N");
                    // Uses the same string format as NormeLorBaseService, with verb GET, this
                    // fixed path and an empty body, so it ends in a newline after the nonce.
                    string stringToSign = $"GET\n/api/Token/Show\n{timestamp}\n{nonce}\n";
                    string signature = ComputeHmacSha256(stringToSign, Appsecret);

                    var authHeader = new Dictionary<string, string>
                    {
                        { "I-AppId", AppId },
                        { "I-Timestamp", timestamp },
                        { "I-Nonce", nonce },
                        { "I-Sign", signature }
                    };

                    // The AppId travels in its own I-AppId header next to the signature.
                    var secResultModel = WebBaseTHelper.HttpClientGet<NormeLorTokenReqly>(secureUrl, authHeader);
                    // Both the transport result and the server's own Success flag must be true.
                    if (secResultModel != null && secResultModel.Success && secResultModel.Value != null && secResultModel.Value.Success)
                    {
                        result.Code = secResultModel.Value.Data?.access_token ?? string.Empty;
                        // Missing Data falls back to an empty token and a lifetime of 7200.
                        result.Id = secResultModel.Value.Data?.expires_in ?? 7200;
                        result.Msg = DateTime.Now.AddSeconds(result.Id).ToString();
                        result.Success = true;
                        return result;
                    }
                    // The server's message is preferred, then the transport message, then a fixed
                    // fallback text.
                    result.Msg = secResultModel?.Value?.Msg ?? secResultModel?.Msg ?? "获取 Token 失败";
                }
                catch (Exception ex)
                {
                    // The exception is logged as a warning and its message returned in the failed
                    // result.
                    _logger.LogWarning("通过 HMAC-SHA256 签名获取 Token 出现异常: {Message}", ex.Message);
                    result.Msg = ex.Message;
                }
                // 有 Appsecret 时不降级为查询字符串模式，以免 Appsecret 出现在 URL 中
                return result;
            }

            // 兼容传统 ?AppId=xxx&Appsecret=xxx 查询字符串模式（未配置 Appsecret 时）
            var resultModel = WebBaseTHelper.HttpClientGet<NormeLorTokenReqly>($"{baseUrl}/api/Token/Show/?AppId={Uri.EscapeDataString(AppId)}&Appsecret={Uri.EscapeDataString(Appsecret)}");
            // In query-string mode the credentials are URL-escaped. A transport failure copies the
            // helper's Msg and Code, while a server rejection copies only the server's Msg.
            if (resultModel != null && resultModel.Success && resultModel.Value != null)
            {
                var selectResult = resultModel.Value;
                if (selectResult.Success)
                {
                    result.Code = selectResult.Data?.access_token ?? string.Empty;
                    result.Id = selectResult.Data?.expires_in ?? 7200;
                    result.Msg = DateTime.Now.AddSeconds(result.Id).ToString();
                    result.Success = true;
                }
                else
                {
                    result.Msg = selectResult.Msg ?? string.Empty;
                }
            }
            else
            {
                result.Msg = resultModel?.Msg ?? "获取 Token 失败";
                result.Code = resultModel?.Code ?? string.Empty;
            }
            return result;
        }

        /// <summary>
        /// 计算 HMAC-SHA256 哈希
        /// </summary>
        private static string ComputeHmacSha256(string stringToSign, string secret)
        {
            // Same UTF-8 input and 64-character lowercase hex output as the signing helper in
            // NormeLorBaseService.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                byte[] hashBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign));
                return Convert.ToHexString(hashBytes).ToLowerInvariant();
            }
        }
    }
}
