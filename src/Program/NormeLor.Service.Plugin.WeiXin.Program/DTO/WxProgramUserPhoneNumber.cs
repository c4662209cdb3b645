/*
 * Phone number lookup result, carrying the watermark app id and timestamp along with the number
 * and country code.
 */
using NormeLor.Frame.Core.Common.Model;

namespace NormeLor.Service.Plugin.WeiXin.Program.DTO
{
    public class WxProgramUserPhoneNumber : ResultBaseModel
    {
        public string Appid { set; get; }
        public string Timestamp { set; get; }
        public string PhoneNumber { set; get; }
        public string CountryCode { set; get; }
    }
}
