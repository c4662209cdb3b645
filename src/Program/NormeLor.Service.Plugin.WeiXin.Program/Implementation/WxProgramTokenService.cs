/*
 * Gets a WeChat mini-program access token and caches it in Redis, keyed by app id. The config is
 * read from config/WeiXinProgram.json when the service is built and is exposed through ReadConfig,
 * which WxProgramUserInfoService also uses for ApiHost and credentials. ShowAccessTokenRedisAsync
 * checks the cache first and calls /cgi-bin/token only on a miss. Successful results are stored
 * and failures are not. With IsAuthorize set, the parameterless overload returns a fixed stub
 * instead of a real token.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.WeiXin.Program.DTO;
using Senparc.Weixin.MP.Entities;
using System;
using System.Threading.Tasks;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Extensions;

namespace NormeLor.Service.Plugin.WeiXin.Program.Implementation
{
    public class WxProgramTokenService : ServiceBase, IWxProgramTokenService
    {
        /// <summary>
        /// Loaded once per instance in the constructor. The service is registered as transient, so
        /// each resolution re-reads the JSON file.
        /// </summary>
        private readonly WxProgramConfig Config;

        private readonly IRedisCachesService redisCachesService;
        private readonly IConfigServerice configServerice;

        private readonly ILogger _logger;

        public WxProgramTokenService(ILoggerFactory loggerFactory,
            IRedisCachesService _redisCachesService,
            IConfigServerice _configServerice)
        {
            redisCachesService = _redisCachesService;

            _logger = loggerFactory.CreateLogger<IWxProgramTokenService>();
            
            configServerice = _configServerice;
            if (Config == null)
            {
                Config = configServerice
                  .ReadConfig<WxProgramConfig>("config/WeiXinProgram.json");
            }
        }

        public WxProgramConfig ReadConfig()
        {
            return Config;
        }
        /// <summary>
        /// The stub uses Id 120 as its lifetime and the text IsAuthorize in Code where a token
        /// would be. A caller reading Code gets that text, not a usable token.
        /// </summary>
        public async Task<ResultBaseModel> ShowAccessTokenRedisAsync()
        {
            var result = new ResultBaseModel();
            WxProgramConfig config = ReadConfig();
            if (config.IsAuthorize)
            {
                result.Success = true;
                result.Msg = "config.IsAuthorize";
                result.Code = "IsAuthorize";
                result.Id = 120;
                return result;
            }
            return await ShowAccessTokenRedisAsync(config.Appid, config.Secret);
        }
        /// <summary>
        /// The returned model holds the token in Code, the lifetime in seconds in Id, and the local
        /// expiry time in Msg. The cache key includes AppId, so different apps never share a token.
        /// </summary>
        public async Task<ResultBaseModel> ShowAccessTokenRedisAsync(string AppId = "", string Appsecret = "")
        {
            var key = $"ShowWxProgramAccessToken-{AppId}";
            var result = await redisCachesService.StringGetAsync(key, (ResultBaseModel)null);
            if (result == null)
            {
                result = ShowAccessToken(AppId, Appsecret);
                // Only successful results are cached, so a failed fetch is retried on the next
                // call. The expiry passed is the lifetime minus 5: an expires_in of 7200 gives
                // 7195, so the entry lapses just before the token does.
                if (result.Success)
                {
                    await redisCachesService.StringAddAsync(key, result, result.Id - 5, true);
                }
            }
            return result;
        }
        public ResultBaseModel ShowAccessToken(string AppId = "", string Appsecret = "")
        {
            return AccessToken(AppId, Appsecret);
        }
        /// <summary>
        /// Blocking GET to the token endpoint on ApiHost. Success is set only when an access_token
        /// comes back.
        /// </summary>
        private ResultBaseModel AccessToken(string AppId, string Appsecret)
        {
            var result = new ResultBaseModel();
            ResultBaseTModel< AccessTokenResult > response = WebBaseTHelper.HttpClientGet<AccessTokenResult>($"{Config.ApiHost}/cgi-bin/token?grant_type=client_credential&appid={AppId}&secret={Appsecret}");
            if (response.Success)
            {
                if (!String.IsNullOrEmpty(response.Value.access_token))
                {
                    result.Code = response.Value.access_token;
                    result.Id = response.Value.expires_in;
                    // Records when the token ends by the local clock, for example now plus 7200
                    // seconds.
                    result.Msg = DateTime.Now.AddSeconds(response.Value.expires_in).ToString();
                    result.Success = true;
                }
                else
                {
                    // WeChat answered but sent no token. Its errmsg is kept and Success is left
                    // unset.
                    result.Msg = response.Value.errmsg;
                }
                
            }
            else
            {
                // The HTTP helper itself failed, so its own Msg and Code are passed through.
                result.Msg = response.Msg;
                result.Code = response.Code;
            }

            return result;
        }
    }
}
