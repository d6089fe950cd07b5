/*
 * Declares token access. ReadConfig exposes the loaded settings, the async overloads return a
 * token that may come from the cache, and ShowAccessToken fetches one straight from the server.
 */
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Interface.Model;

namespace NormeLor.Service.Plugin.Interface
{
    /// <summary>
    /// Token
    /// </summary>
    public interface INormeLorTokenService
    {

        NormeLorInterConfig ReadConfig();
        Task<ResultBaseModel> ShowAccessTokenRedisAsync();
        Task<ResultBaseModel> ShowAccessTokenRedisAsync(string AppId = "", string Appsecret = "");
        ResultBaseModel ShowAccessToken(string AppId = "", string Appsecret = "");
    }
}
