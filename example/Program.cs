// Does the host's part, as a NormeLor host would load the plug-in: gives it logging, config and the Redis cache,
// runs ModuleInitializer's registrations, then runs one job and prints its result as JSON.
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.WeiXin.Program;
using System;
using System.Linq;

// Builds the services the way a host would, picks one plug-in call from the command-line arguments
// and prints what it returns. The overloads take the code last, while the command line gives it
// first.
var services = Host.Start();
var token = services.GetRequiredService<IWxProgramTokenService>();
var user = services.GetRequiredService<IWxProgramUserInfoService>();
object result = args switch
{
    ["token"] => await token.ShowAccessTokenRedisAsync(),
    ["token", var appid, var secret] => await token.ShowAccessTokenRedisAsync(appid, secret),
    ["session", var code] => await user.ShowCode2SessionAsync(code),
    ["session", var code, var appid, var secret] => await user.ShowCode2SessionAsync(appid, secret, code),
    ["phone", var code] => await user.ShowUserPhonenumberAsync(code),
    ["phone", var code, var appid, var secret] => await user.ShowUserPhonenumberAsync(appid, secret, code),
    _ => null
};
Console.WriteLine(result == null ? "usage: token [appid secret] | session <code> [appid secret] | phone <code> [appid secret]" : StringHelper.Serialize(result));

public static class Host
{
    public static IServiceProvider Start()
    {
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IConfigServerice, ConfigServerice>()
            .AddSingleton<IRedisCachesService>(new RedisCachesService("127.0.0.1:6379"));
        // Actions run in ascending key order, and OrderBy keeps the listed order for equal keys.
        // They run after the three registrations above, so a later registration of the same
        // service type is the one GetRequiredService returns.
        foreach (var action in new ModuleInitializer().ConfigureServicesActionsByPriorities.OrderBy(a => a.Key))
        {
            action.Value(services);
        }
        return services.BuildServiceProvider();
    }
}
