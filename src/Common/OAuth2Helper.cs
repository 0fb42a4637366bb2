/*
 * Builds the WeChat OAuth2 authorize URL. OAuch2 fills a Model.OAuth2 with the escaped redirect
 * URL, response_type "code", scope "snsapi_base" and an empty state, then hands it to Create,
 * which only formats the fields into the query string.
 */
using System;


namespace WxHelper.Common
{
   public class OAuth2Helper
    {
      public string Create(Model.OAuth2 oh)
      {
          // No escaping happens here, so values given straight to Create must already be
          // URL-encoded; a null field formats as empty text.
          string url = string.Format("https://open.weixin.qq.com/connect/oauth2/authorize?appid={0}&redirect_uri={1}&response_type={2}&scope={3}&state={4}#wechat_redirect", oh.appid, oh.redirect_uri, oh.response_type, oh.scope, oh.state);
          return url;
      }
      /// <summary>
      /// 与Create不一样多加了一个参数cropId
      /// </summary>
      /// <param name="url"></param>
      /// <param name="cropId"></param>
      /// <returns></returns>
      public string OAuch2(string url,string cropId=null){
          Model.OAuth2 oh = new Model.OAuth2
          {
              appid = cropId,//第三方应用的cropId
              redirect_uri = Uri.EscapeDataString(url),//微信帐号的跳转链接
              response_type = "code",
              scope = "snsapi_base",
              state = ""
          };
          return Create(oh);
      }

    }

   
}
