namespace NormeLor.Service.Plugin.WeiXin.Program.DTO
{
    /// <summary>
    /// When IsAuthorize is true, the Authorize* values are returned instead of calling the WeChat
    /// API. ApiHost prefixes every request path.
    /// </summary>
    public class WxProgramConfig
    {
        /// <summary>
        /// 是否走授权api
        /// </summary>
        public bool IsAuthorize { set; get; }
        /// <summary>
        /// 缓存
        /// </summary>
        public bool IsCache { set; get; }
        public string Appid { set; get; }
        public string Secret { set; get; }
        /// <summary>
        /// 模拟的小程序openid
        /// </summary>
        public string AuthorizeOpenid { set; get; }
        /// <summary>
        /// 模拟的小程序unionid
        /// </summary>
        public string AuthorizeUnionid { set; get; }
        /// <summary>
        /// 模拟的小程序session_key
        /// </summary>
        public string AuthorizeSessionKey { set; get; }
        /// <summary>
        /// 模拟的手机号码
        /// </summary>
        public string AuthorizePhoneNumber { set; get; }
        /// <summary>
        /// 微信api地址
        /// </summary>
        public string ApiHost { set; get; } = "https://api.weixin.qq.com";
    }
}
