/*
 * Contract for exchanging a mini-program login code for openid, unionid and session key, and a
 * phone code for a phone number. Each has a configured-app overload and an explicit-credentials
 * overload.
 */
using NormeLor.Service.Plugin.WeiXin.Program.DTO;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Program
{
    public interface IWxProgramUserInfoService
    {
        Task<WxProgramUserInfo> ShowCode2SessionAsync(string Code);

        Task<WxProgramUserInfo> ShowCode2SessionAsync(string AppId, string Appsecret, string Code);
        Task<WxProgramUserPhoneNumber> ShowUserPhonenumberAsync(string Code);
        Task<WxProgramUserPhoneNumber> ShowUserPhonenumberAsync(string AppId, string Appsecret, string Code);
    }
}
