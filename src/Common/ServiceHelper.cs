using System.Text;

using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using WxHelper.Model;
using WxHelper.Wxhelper;
using System.Net.Mail;


namespace WxHelper.Common
{
   /// <summary>
   /// Suite API calls. Each posts the caller's JSON body unchanged as UTF-8 and passes the reply
   /// through MsgHelper.GetMsgResult.
   /// </summary>
   public class ServiceHelper
    {
      #region 2.企业号代开发API
      /// <summary>
      /// 套件的suite_access_token，即get_suite_token返回的
      /// </summary>
      public string AccessToken { get; set; }

      /// <summary>
      ///  文档参考：https://qyapi.weixin.qq.com/cgi-bin/service/get_suite_token
      /// </summary>
      /// <param name="data"></param>
      /// <returns></returns>
       public string get_suite_token(string data)
      {
          // data is not validated here; the endpoint sees it exactly as passed.
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/service/get_suite_token");
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL     必需项    
              PostEncoding = Encoding.UTF8,
              Method = "POST",
              Postdata = data
          };
          // Html is the raw response body. A success reply carrying the token comes back as JSON and
          // an error comes back as Chinese text, so callers reading the token must check which they
          // got.
          string html = h.GetHtml(item).Html;
          return MsgHelper.GetMsgResult(html);
      }

      /// <summary>
      /// 文档参考：https://qyapi.weixin.qq.com/cgi-bin/service/get_pre_auth_code?suite_access_token=YOUR_SUITE_ACCESS_TOKEN
      /// </summary>
      /// <param name="data"></param>
      /// <returns></returns>
       public string get_pre_auth_code(string data)
      {
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/service/get_pre_auth_code?suite_access_token={0}", AccessToken);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL     必需项    
              PostEncoding = Encoding.UTF8,
              Method = "POST",
              Postdata = data
          };
          string html = h.GetHtml(item).Html;
          return MsgHelper.GetMsgResult(html);
      }

      /// <summary>
      /// 文档参考：https://qyapi.weixin.qq.com/cgi-bin/service/get_permanent_code?suite_access_token=xxxx
      /// </summary>
      /// <param name="data"></param>
      /// <returns></returns>
       public string get_permanent_code(string data)
      {
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/service/get_permanent_code?suite_access_token={0}", AccessToken);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL     必需项    
              PostEncoding = Encoding.UTF8,
              Method = "POST",
              Postdata = data
          };
          string html = h.GetHtml(item).Html;
          return MsgHelper.GetMsgResult(html);
      }
      #endregion
    }
}
