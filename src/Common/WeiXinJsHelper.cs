/*
 * Fetches JS-SDK tickets. Create sets the access token, and the two methods GET their ticket
 * endpoints with it and return the raw JSON text. The two callback classes are plain
 * string-property shapes matching fields those responses can carry, for the caller to deserialize
 * into.
 */
using System.Text;

namespace WxHelper.Common
{
    public class WeiXinJsHelper
    {

        public string AccessToken { get; set; }


        /// <summary>
        /// Unlike UserHelper.Create, this takes no aid, so the fallback calls Common.GetToken()
        /// with no argument.
        /// </summary>
        public static WeiXinJsHelper Create(string accessToken = null)
        {
            return new WeiXinJsHelper()
            {
                AccessToken = accessToken ?? Common.GetToken()
            };
        }

        public string Get_jsapi_ticket()
        {
            // PostEncoding below has no effect because HttpHelper writes a body only for POST.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/get_jsapi_ticket?access_token={AccessToken}";

            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,//URL     必需项  
                PostEncoding = Encoding.UTF8,     //编码格式（utf-8,gb2312,gbk）  可选项 默认类容中有设置  
                Method = "GET",//URL     可选项 默认为Get 
            };
            return http.GetHtml(item).Html;

        }




        public string get_ticket()
        {
            // The ticket type is fixed to contact in the query string.
            string url = $" https://qyapi.weixin.qq.com/cgi-bin/ticket/get?access_token={AccessToken}&type=contact";

            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = url,//URL     必需项  
                PostEncoding = Encoding.UTF8,     //编码格式（utf-8,gb2312,gbk）  可选项 默认类容中有设置  
                Method = "GET",//URL     可选项 默认为Get 
            };
            return http.GetHtml(item).Html;

        }

    }


    /// <summary>
    /// Every property is a string, including errcode and expires_in.
    /// </summary>
    public class WeiXinJsCallBack
    {
        public string errcode { get; set; }

        public string errmsg { get; set; }

        public string ticket { get; set; }

        public string expires_in { get; set; }
    }

        /// <summary>
        /// This has the same fields as WeiXinJsCallBack plus group_id.
        /// </summary>
        public class WeiXinJsapi_ticketCallBack
    {
        public string errcode { get; set; }

        public string errmsg { get; set; }

        public string group_id { get; set; }

        public string ticket { get; set; }

        public string expires_in { get; set; }
    }
}
