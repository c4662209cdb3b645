// Stand-in for the WeChat API (api.weixin.qq.com), which can't be reached here: answers the three calls that the
// plug-in makes, for the apps and users in appsettings.json, errors as HTTP 200 with errcode and errmsg.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

WeiXinApi.Build(args).Run();

public static class WeiXinApi
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var app = builder.Build();
        var apps = app.Configuration.GetSection("Apps").Get<App[]>()!;
        var users = app.Configuration.GetSection("Users").Get<User[]>()!;
        // Tokens here stay valid for as long as the app runs, unlike WeChat, where an access_token
        // lapses after expires_in seconds.
        var tokens = new ConcurrentDictionary<string, string>(); // access_token -> appid

        object Error(int code, string msg) => new { errcode = code, errmsg = msg };
        string Random() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        object? CheckApp(string? grantType, string expected, string? appid, string? secret) =>
            grantType != expected ? Error(40002, "invalid grant_type")
            : apps.FirstOrDefault(a => a.Appid == appid) is not { } found ? Error(40013, "invalid appid")
            : found.Secret != secret ? Error(40125, "invalid appsecret") : null;

        app.MapGet("/cgi-bin/token", (string? grant_type, string? appid, string? secret) =>
        {
            if (CheckApp(grant_type, "client_credential", appid, secret) is { } error) return error;
            var token = Random();
            tokens[token] = appid!;
            return new { access_token = token, expires_in = 7200 };
        });

        app.MapGet("/sns/jscode2session", (string? appid, string? secret, string? js_code, string? grant_type) =>
        {
            if (CheckApp(grant_type, "authorization_code", appid, secret) is { } error) return error;
            // Here a login or phone code can be used any number of times, unlike WeChat, where
            // each such code is good for one use only.
            if (users.FirstOrDefault(u => u.Code == js_code) is not { } user) return Error(40029, "invalid code");
            // 与微信一致：同一用户在不同小程序下的openid不同
            var openid = "o" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(appid + "/" + user.Unionid)))[..27];
            return new { openid, session_key = Random()[..24], unionid = user.Unionid };
        });

        app.MapPost("/wxa/business/getuserphonenumber", (string? access_token, PhoneRequest request) =>
        {
            if (access_token is null || !tokens.TryGetValue(access_token, out var appid)) return Error(40001, "invalid credential");
            if (users.FirstOrDefault(u => u.PhoneCode == request.code) is not { } user) return Error(40029, "invalid code");
            var watermark = new { appid, timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            return new { errcode = 0, errmsg = "ok", phone_info = new { purePhoneNumber = user.PhoneNumber, countryCode = user.CountryCode, watermark } };
        });

        return app;
    }

    record App(string Appid, string Secret);
    record User(string Code, string PhoneCode, string Unionid, string PhoneNumber, string CountryCode);
    record PhoneRequest(string? code);
}
