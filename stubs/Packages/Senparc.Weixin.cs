// Stand-in for Senparc.Weixin (not served here): the WeChat API answers that the plug-in reads,
// with only the fields it reads, named as the API's JSON names them.
namespace Senparc.Weixin
{
    public enum ReturnCode
    {
        /// <summary>
        /// Only 0 is named here, while Senparc.Weixin's ReturnCode also names many error codes.
        /// </summary>
        请求成功 = 0
    }
}

namespace Senparc.Weixin.MP.Entities
{
    public class AccessTokenResult
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string errmsg { get; set; }
    }
}

namespace Senparc.Weixin.WxOpen.AdvancedAPIs.Sns
{
    public class JsCode2JsonResult
    {
        public string openid { get; set; }
        public string session_key { get; set; }
        public string unionid { get; set; }
        public ReturnCode errcode { get; set; }
        public string errmsg { get; set; }
    }
}

namespace Senparc.Weixin.WxOpen.AdvancedAPIs.WxApp.Business.JsonResult
{
    public class GetUserPhoneNumberJsonResult
    {
        public ReturnCode errcode { get; set; }
        public string errmsg { get; set; }
        public PhoneInfo phone_info { get; set; }
    }

    public class PhoneInfo
    {
        public string purePhoneNumber { get; set; }
        public string countryCode { get; set; }
        public Watermark watermark { get; set; }
    }

    public class Watermark
    {
        public string appid { get; set; }
        public long timestamp { get; set; }
    }
}
