/*
 * Sends a caller-built JSON message body by POST to the WeChat Work message send endpoint and
 * returns the reply after MsgHelper.GetMsgResult. Create sets AccessToken first, so call it (or
 * set AccessToken) before Send.
 */
using System.Text;

namespace WxHelper.Common
{
    public class MessageForPushDataHelper
    {
        /// <summary>
        /// 调用接口凭证
        /// </summary>
        public string AccessToken { get; set; }

        public static MessageForPushDataHelper Create(string aid = null, string accessToken = null)
        {
            // A non-null accessToken is used as given; only a null one makes Common.GetToken(aid)
            // supply the token.
            return new MessageForPushDataHelper
            {
                AccessToken = accessToken ?? Common.GetToken(aid)
            };
        }
        /// <summary>
        /// API文档：http://work.weixin.qq.com/api/doc#10167
        /// </summary>
        public string Send(string data)
        {
            // No agentid is added to the URL, so the request body in data must name the target.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/message/send?access_token={AccessToken}";
            HttpHelper http = new HttpHelper(null);
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "POST",
                Postdata = data
            };
            HttpResult result = http.GetHtml(item);
            return MsgHelper.GetMsgResult(result.Html);
        }
    }
}
