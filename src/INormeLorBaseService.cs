/*
 * Declares the generic call that sends a request with a verb, relative URL, payload and optional
 * token, and returns a typed result.
 */
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Interface.Model;

namespace NormeLor.Service.Plugin.Interface
{
    public interface INormeLorBaseService
    {
         Task<ResultBaseTModel<T>> HttpAsync<T>(HttpMethodStatus httpMethod, string Url, object Post,string token);
    }
}
