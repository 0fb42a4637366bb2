using System.Text;

namespace WxHelper.Common
{
   /// <summary>
   /// Tag API calls sharing one stored access token. Each returns MsgHelper.GetMsgResult output:
   /// raw JSON when the reply has no errcode or is a success carrying data, otherwise text, where
   /// a bare errcode "0" becomes "请求成功".
   /// </summary>
   public class TagHelper
    {
      public string AccessToken { get; set; }   

      /// <summary>
      /// 创建TagHelper帮助类
      /// </summary>
      /// <returns></returns>
      public static TagHelper Create(string accessToken = null)
      {
          // The token is fetched once here and never refreshed, so after it expires calls return
          // the "access_token超时" text.
          return new TagHelper()
          {
              AccessToken = accessToken==null?Common.GetToken():accessToken
          };
      }

      /// <summary>
      /// 创建标签把你测试好的传递过来就行了（文档：https://qyapi.weixin.qq.com/cgi-bin/tag/create?access_token=accesstoken001）
      ///大概的结构如下： {
      ///                     "tagname": "UI",
      ///                     "tagid": 13
      ///                  }
      /// </summary>
      /// <param name="data"></param>
      /// <returns></returns>
      public string CreateTag(string data)
      {
          // AccessToken is inserted unescaped into the query.
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/tag/create?access_token={0}",AccessToken);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL 
              PostEncoding = Encoding.UTF8,
              Method = "POST",
              Postdata =data
          };
          string html = h.GetHtml(item).Html;
          return  MsgHelper.GetMsgResult(html);

      }

      /// <summary>
      /// 更新标签（文档:https://qyapi.weixin.qq.com/cgi-bin/tag/update?access_token=accesstoken001）
      /// </summary>
      /// <param name="data"></param>
      /// <returns></returns>
      public string UpdateTag(string data)
      {
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/tag/update?access_token={0}",AccessToken);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL 
              PostEncoding = Encoding.UTF8,
              Method = "POST",
              Postdata =data
          };
          string html = h.GetHtml(item).Html;
          return MsgHelper.GetMsgResult(html);
      }

      /// <summary>
      /// 删除标签（文档：https://qyapi.weixin.qq.com/cgi-bin/tag/delete?access_token=accesstoken001&tagid=TAGID）
      /// </summary>
      /// <param name="tagid"></param>
      /// <returns></returns>
      public string DeleteTag(string tagid)
      {
          // tagid is inserted unescaped, and characters such as & or spaces would change the
          // query, so pass a value that needs no escaping.
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/tag/delete?access_token={0}&tagid={1}",AccessToken,tagid);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL     
              PostEncoding = Encoding.UTF8,
              Method = "GET",
             
          };
          string html = h.GetHtml(item).Html;
          return MsgHelper.GetMsgResult(html);
      }

      /// <summary>
      /// 获取标签成员 https://qyapi.weixin.qq.com/cgi-bin/tag/get?access_token=accesstoken001&tagid=TAGID 
      /// </summary>
      /// <param name="tagid"></param>
      /// <returns></returns>
      public string GetTag(string tagid)
      {
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/tag/get?access_token={0}&tagid={1}",AccessToken,tagid);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL     
              PostEncoding = Encoding.UTF8,
              Method = "GET",
          };
          string html = h.GetHtml(item).Html;
          // A success reply carries the member list, so the JSON is returned; an error becomes
          // text.
          return MsgHelper.GetMsgResult(html);
      }

      /// <summary>
      ///  增加标签成员
      /// </summary>
      /// <param name="data">data格式为：{"tagid":"12","userlist":["admin1"],"partylist":[6]}</param>
      /// <returns></returns>
      public string AddTagUsers(string data)
      {
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/tag/addtagusers?access_token={0}",AccessToken);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL 
              PostEncoding = Encoding.UTF8,
              Method = "POST",
              Postdata = data
          };
          string html = h.GetHtml(item).Html;
          // When the reply has invaliduser, GetMsgResult lists those users after the code text.
          return MsgHelper.GetMsgResult(html);
      }

      /// <summary>
      ///  删除标签成员
      /// </summary>
      /// <param name="data">data格式为：{"tagid":"12","userlist":["admin1"],"partylist":[6]}</param>
      /// <returns></returns>
      public string DelTagUsers(string data)
      {
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/tag/deltagusers?access_token={0}",AccessToken);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL 
              PostEncoding = Encoding.UTF8,
              Method = "POST",
              Postdata = data
          };
          string html = h.GetHtml(item).Html;
          return MsgHelper.GetMsgResult(html);
      }

      /// <summary>
      /// 获取标签列表（文档：https://qyapi.weixin.qq.com/cgi-bin/tag/list?access_token=accesstoken001）
      /// </summary>
      /// <returns></returns>
      public string ListTag()
      {
          string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/tag/list?access_token={0}",AccessToken);
          HttpHelper h = new HttpHelper();
          HttpItem item = new HttpItem()
          {
              URL = url,//URL     
              PostEncoding = Encoding.UTF8,
              Method = "GET",
              
          };
          string html = h.GetHtml(item).Html;
          // As with GetTag, a success reply comes back as the tag list JSON.
          return MsgHelper.GetMsgResult(html);
      }

    }
}
