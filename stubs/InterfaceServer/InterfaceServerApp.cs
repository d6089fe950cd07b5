// 替身（stand-in）：远程接口 API 服务。校验 HMAC-SHA256 签名，发放 Token，并把收到的签名请求原样答回。
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace NormeLor.InterfaceServer
{
    public static class InterfaceServerApp
    {
        /// <summary>
        /// 用命令行参数（--urls、--AppId、--Appsecret）建立服务
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            string appId = app.Configuration["AppId"] ?? string.Empty;
            string appsecret = app.Configuration["Appsecret"] ?? string.Empty;
            var tokens = new ConcurrentDictionary<string, DateTime>();

            bool SignOk(HttpRequest request, string method, string path, string body)
            {
                string stringToSign = $"{method}\n{path}\n{request.Headers["I-Timestamp"]}\n{request.Headers["I-Nonce"]}\n{body}";
                byte[] hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(appsecret), Encoding.UTF8.GetBytes(stringToSign));
                return request.Headers["I-Sign"] == Convert.ToHexString(hash).ToLowerInvariant();
            }

            app.MapGet("/api/Token/Show", (HttpRequest request) =>
            {
                string? why = request.Headers.ContainsKey("I-Sign")
                    ? request.Headers["I-AppId"] != appId ? "I-AppId is unknown" : SignOk(request, "GET", "/api/Token/Show", string.Empty) ? null : "I-Sign is wrong"
                    : request.Query["AppId"] == appId && request.Query["Appsecret"] == appsecret ? null : "AppId or Appsecret is wrong";
                if (why != null)
                {
                    return Results.Json(new { Success = false, Msg = why });
                }
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                tokens[token] = DateTime.UtcNow.AddSeconds(7200);
                return Results.Json(new { Success = true, Data = new { access_token = token, expires_in = 7200 } });
            });

            app.MapMethods("/api/{**path}", new[] { "GET", "POST", "PATCH", "DELETE" }, async (HttpRequest request) =>
            {
                string body = await new StreamReader(request.Body).ReadToEndAsync();
                string token = request.Headers["I-Token"].ToString();
                bool signed = request.Headers.ContainsKey("I-Sign");
                string? why = signed && !SignOk(request, request.Method, request.Path, body) ? "I-Sign is wrong"
                    : token == "IsAuthorize" ? (signed ? null : "IsAuthorize needs I-Sign")
                    : tokens.TryGetValue(token, out var expires) && expires > DateTime.UtcNow ? null : "I-Token is unknown or expired";
                if (why != null)
                {
                    return Results.Json(new { Success = false, Msg = why }, statusCode: 401);
                }
                JsonElement? received = body.Length == 0 ? null : JsonSerializer.Deserialize<JsonElement>(body);
                return Results.Json(new { Success = true, Data = new { request.Method, Path = request.Path.Value, Body = received } });
            });
            return app;
        }
    }
}
