using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Service.Plugin.WeiXin.Program;
using NormeLor.Service.Plugin.WeiXin.Program.DTO;
using StackExchange.Redis;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

public sealed class ApiFixture : IAsyncLifetime
{
    /// <summary>
    /// The tests expect the API to accept these appid and secret pairs, so both must be listed
    /// under Apps in its configuration.
    /// </summary>
    public const string App1 = "wx10000000000000a1", Secret1 = "secret-of-app-1", App2 = "wx20000000000000b2", Secret2 = "secret-of-app-2";

    /// <summary>
    /// Port 0 lets the OS choose a free port, so the real address is only known once the app has
    /// started.
    /// </summary>
    public WebApplication Api { get; } = WeiXinApi.Build(new[] { "--urls", "http://127.0.0.1:0" });

    /// <summary>
    /// Connects at construction, so the fixture fails before any test runs when Redis is down.
    /// </summary>
    public IDatabase Redis { get; } = ConnectionMultiplexer.Connect("127.0.0.1:6379").GetDatabase();

    public async Task InitializeAsync()
    {
        // Must come before any test reads Api.Urls, because the bound port is only there after
        // StartAsync.
        await Api.StartAsync();
        // 上次运行留在Redis里的token对新启动的替身服务无效
        await Redis.KeyDeleteAsync(new RedisKey[] { "ShowWxProgramAccessToken-" + App1, "ShowWxProgramAccessToken-" + App2 });
    }

    /// <summary>
    /// Only stops the server; token keys written by the tests stay in Redis until they expire or
    /// the next run deletes them.
    /// </summary>
    public Task DisposeAsync() => Api.StopAsync();
}

// 同一个类中的测试依次运行：它们都改写配置文件
public class JobTests : IClassFixture<ApiFixture>
{
    private readonly ApiFixture fixture;

    public JobTests(ApiFixture fixture)
    {
        this.fixture = fixture;
    }

    private IServiceProvider Start(bool isAuthorize)
    {
        var config = new WxProgramConfig
        {
            IsAuthorize = isAuthorize, Appid = ApiFixture.App1, Secret = ApiFixture.Secret1, ApiHost = fixture.Api.Urls.First(),
            AuthorizeOpenid = "sim-openid", AuthorizeUnionid = "sim-unionid", AuthorizeSessionKey = "sim-key", AuthorizePhoneNumber = "13900000000"
        };
        // Written before Host.Start, so the provider built next sees this config. The config
        // folder must already exist, because File.WriteAllText does not create folders.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "config/WeiXinProgram.json"), JsonSerializer.Serialize(config));
        return Host.Start();
    }

    [Fact]
    public async Task Token_IsFetchedThenCachedForExpiresInLessFiveSeconds()
    {
        var first = await Start(false).GetRequiredService<IWxProgramTokenService>().ShowAccessTokenRedisAsync();
        // A fresh provider with the same config, so an equal token can only have come from the
        // Redis cache.
        var second = await Host.Start().GetRequiredService<IWxProgramTokenService>().ShowAccessTokenRedisAsync();

        Assert.True(first.Success, first.Msg);
        // The test reads expires_in from Id and the token from Code.
        Assert.Equal(7200, first.Id);
        Assert.Equal(first.Code, second.Code);
        var ttl = await fixture.Redis.KeyTimeToLiveAsync("ShowWxProgramAccessToken-" + ApiFixture.App1);
        // The API's expires_in of 7200 less 5 gives 7195 seconds at the write, and the 10 seconds
        // below that allow for time passing before this read.
        Assert.InRange(ttl.Value.TotalSeconds, 7185, 7195);
    }

    [Fact]
    public async Task Token_FailedAnswerIsNotCached()
    {
        // The API answers an unknown appid with errcode 40013 and HTTP 200. The job must still
        // report failure and write nothing under the key built from the appid passed in.
        var result = await Start(false).GetRequiredService<IWxProgramTokenService>().ShowAccessTokenRedisAsync("wx-unknown", "x");

        Assert.False(result.Success);
        Assert.Equal("invalid appid", result.Msg);
        Assert.False(await fixture.Redis.KeyExistsAsync("ShowWxProgramAccessToken-wx-unknown"));
    }

    [Fact]
    public async Task Login_GoodCodeGivesOpenidAndBadCodeGivesErrcode()
    {
        var users = Start(false).GetRequiredService<IWxProgramUserInfoService>();

        // login-li must be a user code in the API's configuration, and union-li that user's
        // unionid.
        var good = await users.ShowCode2SessionAsync("login-li");
        var bad = await users.ShowCode2SessionAsync("no-such-code");

        Assert.True(good.Success, good.Msg);
        Assert.StartsWith("o", good.Openid);
        Assert.Equal("union-li", good.Unionid);
        Assert.NotEmpty(good.Session_key);
        Assert.False(bad.Success);
        // Code holds the errcode as text, so 40029 becomes "40029".
        Assert.Equal("40029", bad.Code);
        Assert.Equal("invalid code", bad.Msg);
    }

    [Fact]
    public async Task Phone_GoodCodeGivesNumberAndWatermark()
    {
        var result = await Start(false).GetRequiredService<IWxProgramUserInfoService>().ShowUserPhonenumberAsync("phone-li");

        Assert.True(result.Success, result.Msg);
        Assert.Equal("13800138000", result.PhoneNumber);
        Assert.Equal("86", result.CountryCode);
        Assert.Equal(ApiFixture.App1, result.Appid);
        // The API stamps the watermark at request time, and the job hands it on as a string; the
        // 60-second window allows for a slow run.
        Assert.InRange(long.Parse(result.Timestamp), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }

    [Fact]
    public async Task IsAuthorize_AnswersWithTheSimulatedValues()
    {
        // The codes below would be rejected by the API, so the expected answers can only come from
        // the configured Authorize* values.
        var services = Start(true);

        var token = await services.GetRequiredService<IWxProgramTokenService>().ShowAccessTokenRedisAsync();
        var session = await services.GetRequiredService<IWxProgramUserInfoService>().ShowCode2SessionAsync("no-such-code");
        var phone = await services.GetRequiredService<IWxProgramUserInfoService>().ShowUserPhonenumberAsync("no-such-code");

        Assert.Equal("IsAuthorize", token.Code);
        Assert.Equal(("sim-openid", "sim-unionid", "sim-key"), (session.Openid, session.Unionid, session.Session_key));
        Assert.Equal("13900000000", phone.PhoneNumber);
    }

    [Fact]
    public async Task Overloads_UseTheAppThatIsPassedIn()
    {
        var users = Start(false).GetRequiredService<IWxProgramUserInfoService>();

        var configured = await users.ShowCode2SessionAsync("login-li");
        // The same user under App2: the API hashes appid together with unionid, so this openid
        // must differ from App1's.
        var other = await users.ShowCode2SessionAsync(ApiFixture.App2, ApiFixture.Secret2, "login-li");
        var phone = await users.ShowUserPhonenumberAsync(ApiFixture.App2, ApiFixture.Secret2, "phone-li");

        Assert.True(other.Success, other.Msg);
        Assert.NotEqual(configured.Openid, other.Openid);
        // The watermark's appid comes from the token the call used, so App2 here shows the token
        // was fetched for App2 and not for the configured App1.
        Assert.Equal(ApiFixture.App2, phone.Appid);
    }
}
