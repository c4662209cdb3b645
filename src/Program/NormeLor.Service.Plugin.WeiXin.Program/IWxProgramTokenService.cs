/*
 * Contract for reading the mini-program config and getting an access token, either for the
 * configured app or for an explicit app id and secret.
 */
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.WeiXin.Program.DTO;
using Senparc.Weixin.MP.Entities;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Program
{
    /// <summary>
    /// 小程序登录凭证token
    /// </summary>
    public interface IWxProgramTokenService
    {
        WxProgramConfig ReadConfig();
        Task<ResultBaseModel> ShowAccessTokenRedisAsync();

        /// <summary>
        /// Looks up the token per app id through the cache before calling WeChat.
        /// </summary>
        Task<ResultBaseModel> ShowAccessTokenRedisAsync(string AppId = "", string Appsecret = "");
    }
}
