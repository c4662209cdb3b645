// Stand-in for the NormeLor framework (NormeLor.Frame.Core), the maker's own package, which is not to be had:
// only the types and members that the plug-in calls.
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace NormeLor.Frame.Core.Common.Model
{
    public class ResultBaseModel
    {
        public bool Success { set; get; }
        public string Msg { set; get; }
        public string Code { set; get; }
        public int Id { set; get; }
    }

    public class ResultBaseTModel<T>
    {
        public bool Success { set; get; }
        public string Msg { set; get; }
        public string Code { set; get; }
        public T Value { set; get; }
    }
}

namespace NormeLor.Frame.Core.Services
{
    public abstract class ServiceBase
    {
    }
}

namespace NormeLor.Frame.Core.Modules
{
    public interface IModuleInitializer
    {
        IEnumerable<KeyValuePair<Int32, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
    }

    public abstract class ModuleInitializerBase : IModuleInitializer
    {
        public abstract IEnumerable<KeyValuePair<Int32, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
    }
}

namespace NormeLor.Frame.Core.Common.Helper
{
    public static class WebBaseTHelper
    {
        private static readonly HttpClient client = new HttpClient();

        public static ResultBaseTModel<T> HttpClientGet<T>(string url)
        {
            return HttpClientGetAsync<T>(url).GetAwaiter().GetResult();
        }

        public static Task<ResultBaseTModel<T>> HttpClientGetAsync<T>(string url)
        {
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public static Task<ResultBaseTModel<T>> HttpClientPostAsync<T>(string url, string body)
        {
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
        }

        private static async Task<ResultBaseTModel<T>> SendAsync<T>(HttpRequestMessage request)
        {
            var result = new ResultBaseTModel<T>();
            try
            {
                using var response = await client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    result.Value = await response.Content.ReadFromJsonAsync<T>();
                    result.Success = true;
                }
                else
                {
                    result.Msg = response.ReasonPhrase;
                    result.Code = ((int)response.StatusCode).ToString();
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is JsonException)
            {
                result.Msg = ex.Message;
                result.Code = ex.GetType().Name;
            }
            return result;
        }
    }

    public static class StringHelper
    {
        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value);
        }
    }
}

namespace NormeLor.Frame.Core.Common.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// 枚举的[Description]文字，否则名称，否则数值
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            string name = Enum.GetName(value.GetType(), value);
            if (name == null)
            {
                return value.ToString("D");
            }
            return value.GetType().GetField(name).GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
