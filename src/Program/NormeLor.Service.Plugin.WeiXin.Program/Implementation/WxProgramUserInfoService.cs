/*
 * Turns mini-program codes into a user identity and a phone number by calling WeChat's
 * jscode2session and getuserphonenumber endpoints. Every path reads config through
 * IWxProgramTokenService.ReadConfig for ApiHost, the default credentials and the IsAuthorize
 * switch. When IsAuthorize is set, the public methods return the configured Authorize values and
 * make no HTTP call. The phone lookup first gets an access token through the token service's
 * cached path, then posts the phone code as JSON.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Extensions;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Services;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.WeiXin.Program.DTO;
using Senparc.Weixin.WxOpen.AdvancedAPIs.Sns;
using Senparc.Weixin.WxOpen.AdvancedAPIs.WxApp.Business.JsonResult;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Program.Implementation
{
    public class WxProgramUserInfoService : ServiceBase, IWxProgramUserInfoService
    {
        private readonly IWxProgramTokenService wxProgramTokenService;

        private readonly IRedisCachesService redisCachesService;

        private readonly ILogger _logger;

        public WxProgramUserInfoService(ILoggerFactory loggerFactory,
            IRedisCachesService _redisCachesService,
            IWxProgramTokenService _wxProgramTokenService)
        {
            redisCachesService = _redisCachesService;

            _logger = loggerFactory.CreateLogger<WxProgramUserInfoService>();

            wxProgramTokenService = _wxProgramTokenService;
        }



        /// <summary>
        /// Uses the configured Appid and Secret. IsAuthorize is still checked inside the
        /// three-argument overload.
        /// </summary>
        public async Task<WxProgramUserInfo> ShowCode2SessionAsync(string Code)
        {
            WxProgramConfig config = wxProgramTokenService.ReadConfig();
            return await ShowCode2SessionAsync(config.Appid, config.Secret, Code);
        }

        public async Task<WxProgramUserInfo> ShowCode2SessionAsync(string AppId, string Appsecret, string Code)
        {
            WxProgramUserInfo result = new WxProgramUserInfo();
            WxProgramConfig config = wxProgramTokenService.ReadConfig();
            // Mock mode ignores AppId, Appsecret and Code and returns the configured openid,
            // session key and unionid as a success.
            if (config.IsAuthorize)
            {
                result.Openid = config.AuthorizeOpenid;
                result.Session_key = config.AuthorizeSessionKey;
                result.Unionid = config.AuthorizeUnionid;
                result.Success = true;
            }
            else
            {
                result = await Code2SessionAsync(AppId, Appsecret, Code);
            }

            return result;
        }


        /// <summary>
        /// Sends the login code as js_code in a GET request. A non-empty openid is the success
        /// test. Otherwise WeChat's errmsg and the description of its errcode are returned, with
        /// Success unset.
        /// </summary>
        private async Task<WxProgramUserInfo> Code2SessionAsync(string AppId, string Appsecret, string Code)
        {
            WxProgramUserInfo result = new WxProgramUserInfo();
            string url = $"{wxProgramTokenService.ReadConfig().ApiHost}/sns/jscode2session?appid={AppId}&secret={Appsecret}&js_code={Code}&grant_type=authorization_code";
            var response = await WebBaseTHelper.HttpClientGetAsync<JsCode2JsonResult>(url);
            if (response.Success)
            {
                if (!string.IsNullOrEmpty(response.Value.openid))
                {
                    result.Success = true;
                    result.Openid = response.Value.openid;
                    result.Unionid = response.Value.unionid;
                    result.Session_key = response.Value.session_key;
                }
                else
                {
                    result.Msg = response.Value.errmsg;
                    result.Code = response.Value.errcode.ToDescription();
                }

            }
            else
            {
                // The HTTP helper itself failed, so its Msg and Code are copied over.
                result.Msg = response.Msg;
                result.Code = response.Code;
            }

            return result;
        }

        /// <summary>
        /// Uses the configured Appid and Secret. The three-argument overload decides between mock
        /// mode and a real lookup.
        /// </summary>
        public async Task<WxProgramUserPhoneNumber> ShowUserPhonenumberAsync(string Code)
        {
            var config = wxProgramTokenService.ReadConfig();
            return await ShowUserPhonenumberAsync(config.Appid, config.Secret, Code);
        }

        public async Task<WxProgramUserPhoneNumber> ShowUserPhonenumberAsync(string AppId, string Appsecret, string Code)
        {
            WxProgramUserPhoneNumber result = new WxProgramUserPhoneNumber();
            WxProgramConfig config = wxProgramTokenService.ReadConfig();
            // Mock mode returns only the configured number. Appid, Timestamp and CountryCode stay
            // null.
            if (config.IsAuthorize)
            {
                result.Success = true;
                result.PhoneNumber = config.AuthorizePhoneNumber;
            }
            else
            {
                result = await UserPhonenumberAsync(AppId, Appsecret, Code);
            }

            return result;
        }

        /// <summary>
        /// Gets the token through ShowAccessTokenRedisAsync(AppId, Appsecret), which does not check
        /// IsAuthorize, so it may come from the cache or from WeChat. If no token is obtained, the
        /// empty result is returned with no Msg or Code.
        /// </summary>
        private async Task<WxProgramUserPhoneNumber> UserPhonenumberAsync(string AppId, string Appsecret, string Code)
        {
            WxProgramUserPhoneNumber result = new WxProgramUserPhoneNumber();
            var access_token = await wxProgramTokenService.ShowAccessTokenRedisAsync(AppId, Appsecret);
            if (access_token.Success)
            {
                string url = wxProgramTokenService.ReadConfig().ApiHost + "/wxa/business/getuserphonenumber?access_token=" + access_token.Code;
                // The token goes in the query string, and the body is JSON of the form {"code":
                // Code}.
                var response = await WebBaseTHelper.HttpClientPostAsync<GetUserPhoneNumberJsonResult>(url, StringHelper.Serialize(new {
                    code = Code
                }));
                if (response.Success)
                {
                    // Success requires a body whose errcode is the ReturnCode success value. A
                    // null body falls to the else branch, where the ?. operators leave Msg and
                    // Code null.
                    if (response.Value is not null && response.Value.errcode == Senparc.Weixin.ReturnCode.请求成功)
                    {
                        result.Success = true;
                        // If phone_info or watermark is missing, the ?. chains leave these fields
                        // null instead of throwing.
                        result.Appid = response.Value.phone_info?.watermark?.appid;
                        result.Timestamp = response.Value.phone_info?.watermark?.timestamp.ToString();
                        result.PhoneNumber = response.Value.phone_info?.purePhoneNumber;
                        result.CountryCode = response.Value.phone_info?.countryCode.ToString();
                    }
                    else
                    {
                        result.Msg = response.Value?.errmsg;
                        result.Code = response.Value?.errcode.ToString();
                    }
                }
                else
                {
                    result.Msg = response.Msg;
                    result.Code = response.Code;
                }
            }

            return result;
        }
    }
}
