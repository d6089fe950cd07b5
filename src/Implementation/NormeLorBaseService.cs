/*
 * Sends typed HTTP calls to the configured site. Each call resolves a token, builds the full URL
 * and adds an I-Token header. When an Appsecret is configured, it also adds timestamp, nonce and
 * HMAC-SHA256 signature headers, then dispatches by verb through WebBaseTHelper. The configuration
 * is read once from the token service in the constructor and reused for every call. Exceptions are
 * caught and reported through the result's Msg instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Interface.Model;
using System.Security.Cryptography;
using System.Text;

namespace NormeLor.Service.Plugin.Interface.Implementation
{
    public class NormeLorBaseService : Frame.Core.Services.ServiceBase, INormeLorBaseService
    {
        /// <summary>
        /// Supplies both the configuration and, when a caller passes no token, an access token that
        /// may come from the cache.
        /// </summary>
        private readonly INormeLorTokenService normeLorTokenService;

        private readonly IRedisCachesService redisCachesService;
        private readonly ILogger _logger;
        private readonly NormeLorInterConfig normeLorInterConfig;

        public NormeLorBaseService(ILoggerFactory loggerFactory, INormeLorTokenService _normeLorTokenService, IRedisCachesService _redisCachesService)
        {
            redisCachesService = _redisCachesService;
            _logger = loggerFactory.CreateLogger<NormeLorBaseService>();
            normeLorTokenService = _normeLorTokenService;

            // This instance keeps the configuration object returned here for all later calls.
            normeLorInterConfig = normeLorTokenService.ReadConfig();
        }

        /// <summary>
        /// 泛型请求
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <param name="httpMethod"></param>
        /// <param name="Url"></param>
        /// <param name="Post"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ResultBaseTModel<T>> HttpAsync<T>(HttpMethodStatus httpMethod, string Url, object Post, string token)
        {
            var result = new ResultBaseTModel<T>();

            try
            {
                // An explicit token wins. A null or empty one falls back to the token service, and
                // a failed lookup leaves accessToken empty, so no I-Token header is sent. With
                // IsAuthorize set, the returned Code is the literal "IsAuthorize", which is then
                // sent as the token.
                string accessToken = token;
                if (string.IsNullOrEmpty(token))
                {
                    var tokenResult = await normeLorTokenService.ShowAccessTokenRedisAsync();
                    accessToken = tokenResult.Success ? tokenResult.Code : string.Empty;
                }

                // GET requests and null payloads send no body, so json is empty for them and the
                // signed body below is empty too.
                string json = httpMethod == HttpMethodStatus.Get || Post == null ? string.Empty : Post.Serialize();

                string baseUrl = normeLorInterConfig.WebSite?.TrimEnd('/') ?? string.Empty;
                string relativeUrl = Url?.TrimStart('/') ?? string.Empty;
                // Slashes are trimmed on both sides so exactly one joins the parts, e.g. WebSite
                // "host/" and Url "/api/Order?id=1" give "host/api/Order?id=1".
                string fullUrl = $"{baseUrl}/{relativeUrl}";

                IDictionary<string, string> header = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(accessToken))
                {
                    header.Add("I-Token", accessToken);
                }

                // 附加 HMAC-SHA256 全局 Appsecret 防重放签名参数
                if (!string.IsNullOrWhiteSpace(normeLorInterConfig.Appsecret))
                {
                    // The timestamp is in UTC Unix seconds and the nonce is a 32-character hex
                    // GUID, so two signed requests differ even when their payloads are identical.
                    string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                    string nonce = Guid.NewGuid().ToString("N");
                    string verb = httpMethod.ToString().ToUpper();
                    // Only the path is signed, with the query string dropped and a single leading
                    // slash, e.g. "/api/Order?id=1" is signed as "/api/Order".
                    string urlPath = "/" + relativeUrl.Split('?')[0].TrimStart('/');
                    string body = httpMethod == HttpMethodStatus.Get ? string.Empty : (json ?? string.Empty);
                    // Fields are joined by newlines in this fixed order, and the receiver must
                    // rebuild the same string. Changing the order, the verb's case or the
                    // separators breaks verification.
                    string stringToSign = $"{verb}\n{urlPath}\n{timestamp}\n{nonce}\n{body}";
                    string signature = ComputeHmacSha256(stringToSign, normeLorInterConfig.Appsecret);

                    header.Add("I-Timestamp", timestamp);
                    header.Add("I-Nonce", nonce);
                    header.Add("I-Sign", signature);
                }

                // result keeps the empty instance created above unless one of these four cases
                // replaces it.
                switch (httpMethod)
                {
                    case HttpMethodStatus.Post:
                        result = await WebBaseTHelper.HttpClientPostAsync<T>(fullUrl, json, header);
                        break;
                    case HttpMethodStatus.Get:
                        result = await WebBaseTHelper.HttpClientGetAsync<T>(fullUrl, header);
                        break;
                    case HttpMethodStatus.Patch:
                        result = await WebBaseTHelper.HttpClientPatchAsync<T>(fullUrl, json, header);
                        break;
                    case HttpMethodStatus.Delete:
                        result = await WebBaseTHelper.HttpClientDeleteAsync<T>(fullUrl, json, header);
                        break;
                }

                //添加日志服务
                if (normeLorInterConfig.IsLogs)
                {
                    _logger.LogInformation($"HttpPost:{DateTime.Now} Url:{Url} HttpMethod:{httpMethod} Post:{json} Req:{result.Serialize()}");
                }
            }
            catch (Exception ex)
            {
                // On any exception, the result built so far is returned with Msg describing the
                // failure; nothing is rethrown.
                result.Msg = $"HttpPost:{DateTime.Now} Url:{Url} HttpMethod:{httpMethod} {ex.Message}";
                _logger.LogError(result.Msg);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Keys HMAC-SHA256 with the UTF-8 secret and returns the 32-byte digest as 64 lowercase
        /// hex characters, the same way the token service signs.
        /// </summary>
        private static string ComputeHmacSha256(string stringToSign, string secret)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                byte[] hashBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign));
                return Convert.ToHexString(hashBytes).ToLowerInvariant();
            }
        }
    }
}
