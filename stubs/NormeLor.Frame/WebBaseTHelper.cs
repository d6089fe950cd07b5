// 替身（stand-in）：宿主框架 NormeLor.Frame.Core 的 HTTP 帮助类，只含插件调用的成员。
using NormeLor.Frame.Core.Common.Model;
using System.Text;
using System.Text.Json;

namespace NormeLor.Frame.Core.Common.Helper
{
    public static class WebBaseTHelper
    {
        private static readonly HttpClient httpClient = new HttpClient();
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public static ResultBaseTModel<T> HttpClientGet<T>(string url, IDictionary<string, string>? header = null)
        {
            return SendAsync<T>(HttpMethod.Get, url, string.Empty, header).GetAwaiter().GetResult();
        }

        public static Task<ResultBaseTModel<T>> HttpClientGetAsync<T>(string url, IDictionary<string, string> header)
        {
            return SendAsync<T>(HttpMethod.Get, url, string.Empty, header);
        }

        public static Task<ResultBaseTModel<T>> HttpClientPostAsync<T>(string url, string? json, IDictionary<string, string> header)
        {
            return SendAsync<T>(HttpMethod.Post, url, json, header);
        }

        public static Task<ResultBaseTModel<T>> HttpClientPatchAsync<T>(string url, string? json, IDictionary<string, string> header)
        {
            return SendAsync<T>(HttpMethod.Patch, url, json, header);
        }

        public static Task<ResultBaseTModel<T>> HttpClientDeleteAsync<T>(string url, string? json, IDictionary<string, string> header)
        {
            return SendAsync<T>(HttpMethod.Delete, url, json, header);
        }

        /// <summary>
        /// 发送请求：2xx 时 Value 为应答读成的 T，否则 Msg 为应答内容或异常信息
        /// </summary>
        private static async Task<ResultBaseTModel<T>> SendAsync<T>(HttpMethod method, string url, string? json, IDictionary<string, string>? header)
        {
            var result = new ResultBaseTModel<T>();
            try
            {
                using (var request = new HttpRequestMessage(method, url))
                {
                    foreach (var item in header ?? new Dictionary<string, string>())
                    {
                        request.Headers.Add(item.Key, item.Value);
                    }
                    if (!string.IsNullOrEmpty(json))
                    {
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    }
                    using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                    {
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        result.Success = response.IsSuccessStatusCode;
                        result.Code = ((int)response.StatusCode).ToString();
                        if (result.Success)
                        {
                            result.Value = JsonSerializer.Deserialize<T>(body, jsonOptions);
                        }
                        else
                        {
                            result.Msg = body;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Msg = ex.Message;
            }
            return result;
        }
    }
}
