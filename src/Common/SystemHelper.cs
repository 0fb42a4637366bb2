/*
 * Handles enterprise WeChat callback traffic for one application. Create fills the decrypt token,
 * EncodingAESKey, corp ID and access token for an application ID, and sesw decrypts an incoming
 * callback with those values. CheckSignature verifies the callback URL with values passed in
 * directly. ResponseMsg reads decrypted XML and, for anything that is not an event, pushes a fixed
 * text reply through the static sendText. sesw needs an instance from Create, or these properties
 * set first.
 */
using System;

using System.IO;

using System.Xml;
using WxHelper.Model;
using WxHelper.Wxhelper;

namespace WxHelper.Common
{
   public class SystemHelper
    {
     
      /// <summary>
      /// 解密方法
      /// </summary>
      /// <param name="msg_signature"></param>
      /// <param name="timestamp"></param>
      /// <param name="nonce"></param>
      /// <param name="data"></param>
      /// <returns></returns>
      public  string sesw(string msg_signature, string timestamp, string nonce, string data)
      {
          // Uses the instance's token, EncodingAESKey and CorD; on an instance made by
          // Create(null), the first two are empty strings.
          WXBizMsgCrypt wxcpt = new WXBizMsgCrypt(token, EncodingAESKey, CorD);

          string sMsg = string.Empty;
          // The return code is not checked, so after a failed decrypt this returns whatever
          // DecryptMsg left in sMsg, which starts empty.
          int ret = wxcpt.DecryptMsg(msg_signature, timestamp, nonce, data, ref sMsg);
          return sMsg;
      }

     
      /// <summary>
      /// 回复消息
      /// </summary>
      /// <param name="Content"></param>
      /// <param name="ToUserName"></param>
      /// <param name="AgentID"></param>
      public static void sendText(string Content, string ToUserName,string AgentID,string safe,string token=null)
      {
          TextMsgDataForPush t = new TextMsgDataForPush();
          MessageForPushDataHelper mfph = MessageForPushDataHelper.Create(AgentID, token);
          t.touser = ToUserName;
          TextMsg m = new TextMsg();
          m.content = Content;
          t.text = m;
          t.msgtype = MessageForPush.TextMsg;
          t.agentid = AgentID;
         t.safe = safe;
         // sendText returns nothing, so the caller gets no result from the send.
         mfph.Send(JSONHelper.GetJson(t));
      }

     

      public void ResponseMsg(string weixinXML)
      {
          // When a node is missing, SelectSingleNode returns null and the InnerText access throws;
          // that, malformed XML and send errors are all swallowed by the empty catch, so this
          // method never throws.
          try
          {
              XmlDocument docXml = new XmlDocument();
              docXml.LoadXml(weixinXML);

              XmlElement rootElement = docXml.DocumentElement;

              //先获取消息类型
              string MsgType = rootElement.SelectSingleNode("MsgType").InnerText;

              // Events get no reply; every other MsgType gets the same notice, sent with safe "0"
              // and no token argument.
              if (MsgType != "event")
              {
                  sendText("目前还没有开放回复功能,敬请谅解!",
                           rootElement.SelectSingleNode("FromUserName").InnerText,
                           rootElement.SelectSingleNode("AgentID").InnerText,"0");
              }

          }
          catch (Exception)
          {

          }
      }


      public static string CickType = "";

      #region token配置  
      public string AccessToken { get; set; }//应用的token

      public string CorD { get; set; }//套件ID

      public string EncodingAESKey { get; set; }//消息解密的时候要是需要处理之前发送的消息就不能用永久代码（这个解决办法将永久代码赋值给token就可以处理了）

   

      public string token {get;set;}//这个是消息解密的token
      #endregion
      /// <summary>
      /// 创建SystemHelper帮助类
      /// </summary>
      /// <returns></returns>
      public static SystemHelper Create(string ID=null,string accessToken=null)
      {
          // When ID is null, the key and token are empty. A non-numeric ID makes Convert.ToInt32
          // throw FormatException before any object is returned.
          return new SystemHelper()
          {
             EncodingAESKey=ID==null?"":Common.GetEncodingAESKey(Convert.ToInt32(ID)),
             //如果注意执行某个操作先判断 accessToken是否为null，如果不为null调用Common.GetToken(ID),ID也为null，ID为null返回就是应用管理员的token
              AccessToken = accessToken==null?Common.GetToken(ID):accessToken,
              //套件的ID
              CorD = Common.GetCorpId(),
              token=ID==null?"":Common.GetAppToken(Convert.ToInt32(ID))
              

          };
      }

      private int ConvertDateTimeInt(DateTime time)
      {
          // TimeZone.ToLocalTime treats the unspecified 1970-01-01 as UTC, which gives the epoch
          // in local time. In UTC+8 that is 08:00, so a local time of 08:00:10 that day yields 10.
          DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
          int t = (int)(time - startTime).TotalSeconds;
          return t;
      }

      /// <summary>
      /// 企业在注册应用的时候将回调URL去到微信那里去验证，回调URL已证明自己是自己的回调URL
      /// </summary>
      /// <param name="token">企业在第三方注册应用时提供的token</param>
      /// <param name="signature">微信加密签名，signature结合了开发者填写的token参数和请求中的timestamp参数、nonce参数。</param>
      /// <param name="timestamp">时间戳</param>
      /// <param name="nonce">随机数</param>
      /// <param name="corpId">企业corpId</param>
      /// <param name="echostr">随机字符串</param>
      /// <param name="encodingAESKey">加解密key,则为 SUITE_TOKEN </param>
      /// <returns>返回true代表是微信那里配置的企业的 回调URL</returns>
      public  bool CheckSignature(string token, string signature, string timestamp, string nonce, string corpId, string encodingAESKey,string echostr, ref string retEchostr)
      {
          WXBizMsgCrypt wxcpt = new WXBizMsgCrypt(token, encodingAESKey, corpId);
          // The token argument is used here, not the instance property of the same name;
          // retEchostr receives the value to echo back, and any nonzero code yields false.
          int ret = wxcpt.VerifyURL(signature, timestamp, nonce, echostr, ref retEchostr);
          if (ret != 0)
          {
              return false;
          }
          return true;
      }

     
    }
}
