/*
 * Wraps WeChat Work member-management calls around one stored access token. Create fills
 * AccessToken, and each raw method puts that token into the query string of its endpoint. The
 * methods that create, update, batch-delete or invite send the caller's text unchanged as a POST
 * body; the others carry a userid or list filters in the query. Every raw call goes through
 * HttpHelper.GetHtml and returns the response body as an unparsed string. GetUserInfo instead
 * hands off to the Senparc OAuth2Api and returns its typed result.
 */
using Senparc.Weixin.Work.AdvancedAPIs;
using Senparc.Weixin.Work.AdvancedAPIs.OAuth2;
using System.Text;

namespace WxHelper.Common
{
    public class UserHelper
    {
        /// <summary>
        /// Shared by every method and read at call time, so assigning a new token after Create
        /// affects later calls; this class never refreshes it.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// An explicit accessToken wins, and Common.GetToken(aid) is called only when it is null:
        /// Create(accessToken: "t") never uses aid, while Create("a") fetches a token for "a".
        /// </summary>
        public static UserHelper Create(string aid = null,string accessToken = null)
        {
            return new UserHelper()
            {
                AccessToken = accessToken ?? Common.GetToken(aid)
            };
        }


        /// <summary>
        /// 二次验证调试接口
        /// </summary>
        public string authsucc(string userid)
        {
            // No Postdata is set, so HttpHelper sends a POST with an empty body and Content-Length
            // 0. userid is inserted without URL-encoding.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/authsucc?access_token={AccessToken}&userid={userid}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "POST"
            };
            // GetHtml also returns the body of error statuses, so the caller must inspect the
            // returned JSON for failure.
            return http.GetHtml(item).Html;
        }

        /// <summary>
        /// code is passed as-is together with the stored token to the Senparc API, which returns a
        /// typed result instead of a raw string.
        /// </summary>
        public GetUserInfoResult GetUserInfo(string code)
        {
            return OAuth2Api.GetUserId(AccessToken, code);
        }

        public string CreateUser(string data)
        {
            // data becomes the request body verbatim and is labelled application/json by
            // HttpHelper, so the caller must supply the complete JSON.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/create?access_token={AccessToken}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "POST",
                Postdata = data,
            };
            return http.GetHtml(item).Html;
        }

        
        public string UpdateUser(string data)
        {
            // Same pattern as CreateUser, and the body is again the caller's text.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/update?access_token={AccessToken}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "POST",
                Postdata = data,
            };
            return http.GetHtml(item).Html;
        }

        
        public string GetUser(string userid)
        {
            // userid is interpolated without encoding, so a value containing '&' or spaces changes
            // the query.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/get?access_token={AccessToken}&&userid={userid}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "GET"
            };
            return http.GetHtml(item).Html;
        }

        
        public string DeleteUser(string userid)
        {
            // This sends a GET, and GetHtml writes a request body only for POST.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/delete?access_token={AccessToken}&userid={userid}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "GET"
            };
            return http.GetHtml(item).Html;
        }

        
        public string CetListUser(string department_id, string fetch_child, string status)
        {
            // The three filters are inserted as given, so a null argument yields an empty value,
            // e.g. "status=". "Get" is upper-cased to GET by HttpHelper.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/simplelist?access_token={AccessToken}&department_id={department_id}&fetch_child={fetch_child}&status={status}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "Get"
            };
            return http.GetHtml(item).Html;
        }

        
        public string GetList(string department_id, string fetch_child, string status)
        {
            // This builds the same query as CetListUser, but against the list endpoint.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/list?access_token={AccessToken}&department_id={department_id}&fetch_child={fetch_child}&status={status}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "Get"
            };
            return http.GetHtml(item).Html;
        }


        
        public string BatchDelete(string data)
        {
            // data is posted unchanged, so the caller builds the JSON for the batch.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/user/batchdelete?access_token={AccessToken}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "POST",
                Postdata = data,
            };
            return http.GetHtml(item).Html;
        }

        
        public string Send(string data)
        {
            // Posts the caller's text to the invite endpoint rather than a user endpoint.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/invite/send?access_token={AccessToken}";
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "POST",
                Postdata = data,
            };
            return http.GetHtml(item).Html;
        }
    }




}
