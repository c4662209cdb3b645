using NormeLor.Frame.Core.Common.Model;

namespace NormeLor.Service.Plugin.WeiXin.Program.DTO
{
    /// <summary>
    /// 小程序请求用户唯一标识
    /// </summary>
    public class WxProgramUserInfo : ResultBaseModel
    {
        /// <summary>
        /// 用户唯一标识
        /// </summary>
        public string Openid { get; set; }

        /// <summary>
        /// 会话密钥
        /// </summary>
        public string Session_key { get; set; }

        /// <summary>
        /// 用户在开放平台的唯一标识符，在满足 UnionID 下发条件的情况下会返回，详见 <a href="https://developers.weixin.qq.com/miniprogram/dev/framework/open-ability/union-id.html">UnionID 机制说明</a>。
        /// </summary>
        public string Unionid { get; set; }

        
    }
}
