// Stand-in for the Senparc.Weixin.Work package (not served here): only what WxHelper calls, written from its callers.
// Each call is a real HTTPS request to qyapi.weixin.qq.com; a reply whose errcode is not 0 throws ErrorJsonResultException.
using System;
using System.Net.Http;
using System.Text.Json;

namespace Senparc.Weixin
{
    /// <summary>
    /// 接口返回结果的基类
    /// </summary>
    public class WxJsonResult
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }

        internal static T Get<T>(string url) where T : WxJsonResult
        {
            using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true };
            using var client = new HttpClient(handler);
            string json = client.GetStringAsync(url).GetAwaiter().GetResult();
            T result = JsonSerializer.Deserialize<T>(json);
            if (result.errcode != 0)
            {
                throw new Exceptions.ErrorJsonResultException(result, url);
            }
            return result;
        }
    }
}

namespace Senparc.Weixin.Exceptions
{
    /// <summary>
    /// 返回的errcode不为0时抛出
    /// </summary>
    public class ErrorJsonResultException : Exception
    {
        public WxJsonResult JsonResult { get; }
        public string Url { get; }

        public ErrorJsonResultException(WxJsonResult result, string url)
            : base($"微信请求发生错误！错误代码：{result.errcode}，说明：{result.errmsg}")
        {
            JsonResult = result;
            Url = url;
        }
    }
}

namespace Senparc.Weixin.Work.Entities
{
    public class AccessTokenResult : WxJsonResult
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
    }
}

namespace Senparc.Weixin.Work.Containers
{
    using Senparc.Weixin.Work.Entities;

    public static class AccessTokenContainer
    {
        /// <summary>
        /// 用corpId和corpSecret向服务器获取access_token（此替身不缓存，getNewToken不起作用）
        /// </summary>
        public static AccessTokenResult GetTokenResult(string corpId, string corpSecret, bool getNewToken = false)
        {
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/gettoken?corpid={Uri.EscapeDataString(corpId)}&corpsecret={Uri.EscapeDataString(corpSecret)}";
            return WxJsonResult.Get<AccessTokenResult>(url);
        }
    }
}

namespace Senparc.Weixin.Work.AdvancedAPIs.OAuth2
{
    public class GetUserInfoResult : WxJsonResult
    {
        public string UserId { get; set; }
        public string DeviceId { get; set; }
    }
}

namespace Senparc.Weixin.Work.AdvancedAPIs
{
    using Senparc.Weixin.Work.AdvancedAPIs.OAuth2;

    public static class OAuth2Api
    {
        /// <summary>
        /// 用OAuth2的code获取成员的UserId
        /// </summary>
        public static GetUserInfoResult GetUserId(string accessToken, string code)
        {
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/getuserinfo?access_token={Uri.EscapeDataString(accessToken)}&code={Uri.EscapeDataString(code)}";
            return WxJsonResult.Get<GetUserInfoResult>(url);
        }
    }
}
