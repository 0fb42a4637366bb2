/*
 * Turns reply JSON from the enterprise WeChat API into something a caller can show. GetMsgResult
 * parses the reply into Model.SystemMsg and passes replies that carry data through as raw JSON.
 * For any other reply it asks GetMsg for the Chinese text of the errcode. GetMsg is a plain lookup
 * from errcode string to message with an empty-string default, and GetMsgResult relies on that
 * empty default to fall back to the server's own errmsg. Both methods are static and keep no
 * state, so any API helper can call them in any order.
 */
using System;

namespace WxHelper.Common
{
  /// <summary>
  /// There are no fields: both methods take everything from their argument, so supporting a new
  /// code only means adding a case to GetMsg.
  /// </summary>
  public  class MsgHelper
    {
      /// <summary>
      /// Returns the reply itself when it has no errcode, or when it is a success (errcode "0")
      /// that carries data besides errcode and errmsg, so such a reply reaches the caller as raw
      /// JSON. A bare success, a reply with invaliduser and an error come back as text instead,
      /// and callers must tell the two forms apart.
      /// </summary>
      public static string GetMsgResult(string msg)
      {
          // The fields read below are errcode, errmsg and invaliduser; whether the reply carries
          // anything else is judged separately, from the raw text, with JObject in the next test.
          WxHelper.Model.SystemMsg sm = JSONHelper.ParseFormJson<Model.SystemMsg>(msg);
          // errcode is tested against null, so a missing field and a present one behave
          // differently. A "0" reply with data of its own is returned whole; a bare "0" becomes
          // "请求成功" below.
          if (sm.errcode == null || (sm.errcode == "0" && sm.invaliduser == null && Newtonsoft.Json.Linq.JObject.Parse(msg).Count > 2))
          {
              // Example: a reply with errcode "0", errmsg and a taglist has three keys, so Count
              // is 3 and the JSON is returned untouched; with only errcode and errmsg, Count is 2
              // and control falls through to the lookup. JObject.Parse runs only in this success
              // case, because && stops earlier otherwise.
              return msg;
          }
          // Looks up the Chinese text for the code; an unknown code comes back as an empty string,
          // which the Length check below turns into the server's errmsg.
          string errmsg = GetMsg(sm.errcode);
          // This test uses IsNullOrEmpty while the earlier one used == null, so an empty
          // invaliduser both blocks the raw-JSON return and adds nothing here; a "0" reply with
          // invaliduser "" and extra fields ends as plain "请求成功".
          if (!string.IsNullOrEmpty(sm.invaliduser))
          {
              // Worked case: errcode "0", invaliduser "u1|u2" and errmsg "ok" give
              // "请求成功,以下人员发送失败：u1,u2原因：ok". The pipe-separated list is rewritten with commas, and
              // the server errmsg is appended even when a code text was found. For an unknown code
              // errmsg starts empty, so the result begins with the comma.
              errmsg += ",以下人员发送失败：" + sm.invaliduser.Replace("|", ",")+"原因："+sm.errmsg;
          }
          // The text is empty only when GetMsg knew no text for the code and there was no
          // invaliduser to report, e.g. errcode "99999"; the caller then gets the server's errmsg,
          // which may itself be null or empty.
          if (errmsg.Length == 0)
          {
              return sm.errmsg;
          }
          else 
          {
              return errmsg;
          }
      }
          
  
      /// <summary>
      /// 获取返回码信息
      /// </summary>
      /// <param name="errcode"></param>
      /// <returns></returns>
      public static string GetMsg(string errcode)
      {
          string msg = string.Empty;
          // Matching is exact and ordinal on the string, so the code must arrive as plain decimal
          // text: "40014" matches, while " 40014", "040014" or a null errcode fall to default and
          // yield an empty string.
          switch (errcode)
          {
              // Case order does not affect matching, because each label is a distinct constant; a
              // new code can go anywhere in the list, but a duplicate label will not compile.
              case "-1":
                  msg = "系统繁忙";
                  break;
              case "40092":
                  msg = "上传文件无效!";
                  break;
              // GetMsgResult reaches this text for a success only when the reply had two or fewer
              // keys or an invaliduser field; the caller then sees it, possibly followed by the
              // list of users the send failed for.
              case "0":
                  msg = "请求成功";
                  break;
              // From here the 400xx codes map to texts about invalid values: credentials, IDs,
              // menu and button fields, media, tags and similar request parameters.
              case "40001":
                  msg = "获取access_token时Secret错误，或者access_token无效";
                  break;
              case "40002":
                  msg = "不合法的凭证类型";
                  break;
              case "40003":
                  msg = "不合法的UserID";
                  break;
              case "40004":
                  msg = "不合法的媒体文件类型";
                  break;
              case "40005":
                  msg = "不合法的文件类型";
                  break;
              case "40006":
                  msg = "不合法的文件大小";
                  break;
              case "40007":
                  msg = "不合法的媒体文件id";
                  break;
              case "40008":
                  msg = "不合法的消息类型";
                  break;
              case "40013":
                  msg = "不合法的corpid";
                  break;
              case "40014":
                  msg = "不合法的access_token";
                  break;
              case "40015":
                  msg = "不合法的菜单类型";
                  break;
              case "40016":
                  msg = "不合法的按钮个数";
                  break;
              case "40017":
                  msg = "不合法的按钮类型";
                  break;
              case "40018":
                  msg = "不合法的按钮名字长度";
                  break;
              case "40019":
                  msg = "不合法的按钮KEY长度";
                  break;
              case "40020":
                  msg = "不合法的按钮URL长度";
                  break;
              case "40021":
                  msg = "不合法的菜单版本号";
                  break;
              case "40022":
                  msg = "不合法的子菜单级数";
                  break;
              case "40023":
                  msg = "不合法的子菜单按钮个数";
                  break;
              case "40024":
                  msg = "不合法的子菜单按钮类型";
                  break;
              case "40025":
                  msg = "不合法的子菜单按钮名字长度";
                  break;
              case "40026":
                  msg = "不合法的子菜单按钮KEY长度";
                  break;
              case "40027":
                  msg = "不合法的子菜单按钮URL长度";
                  break;
              case "40028":
                  msg = "不合法的自定义菜单使用员工";
                  break;
              case "40029":
                  msg = "不合法的oauth_code";
                  break;
              case "40031":
                  msg = "不合法的UserID列表";
                  break;
              case "40032":
                  msg = "不合法的UserID列表长度";
                  break;
              case "40033":
                  msg = "不合法的请求字符，不能包含\\uxxxx格式的字符";
                  break;
              case "40035":
                  msg = "不合法的参数";
                  break;
              case "40038":
                  msg = "不合法的请求格式";
                  break;
              case "40039":
                  msg = "不合法的URL长度";
                  break;
              case "40040":
                  msg = "不合法的插件token";
                  break;
              case "40041":
                  msg = "不合法的插件id";
                  break;
              case "40042":
                  msg = "不合法的插件会话";
                  break;
              case "40048":
                  msg = "url中包含不合法domain";
                  break;
              case "40054":
                  // This text ends in two spaces, and they are kept in the returned message.
                  msg = "不合法的子菜单url域名  ";
                  break;
              case "40055":
                  msg = "不合法的按钮url域名";
                  break;
              case "40056":
                  msg = "不合法的agentid";
                  break;
              case "40057":
                  msg = "不合法的callbackurl";
                  break;
              case "40058":
                  msg = "不合法的红包参数";
                  break;
              case "40059":
                  msg = "不合法的上报地理位置标志位";
                  break;
              case "40060":
                  msg = "设置上报地理位置标志位时没有设置callbackurl";
                  break;
              case "40061":
                  msg = "设置应用头像失败";
                  break;
              case "40062":
                  msg = "不合法的应用模式";
                  break;
              case "40063":
                  msg = "红包参数为空";
                  break;
              case "40064":
                  msg = "管理组名字已存在";
                  break;
              case "40065":
                  msg = "不合法的管理组名字长度";
                  break;
              case "40066":
                  msg = "不合法的部门列表";
                  break;
              case "40067":
                  msg = "标题长度不合法";
                  break;
              case "40068":
                  msg = "不合法的标签ID";
                  break;
              case "40069":
                  msg = "不合法的标签ID列表";
                  break;
              case "40070":
                  msg = "列表中所有标签（用户）ID都不合法";
                  break;
              case "40071":
                  msg = "不合法的标签名字，标签名字已经存在";
                  break;
              case "40072":
                  msg = "不合法的标签名字长度";
                  break;
              case "40073":
                  msg = "不合法的openid";
                  break;
              case "40074":
                  msg = "news消息不支持指定为高保密消息";
                  break;
              // The 41xxx codes report a required parameter or field that was missing from the
              // request.
              case "41001":
                  msg = "缺少access_token参数";
                  break;
              case "41002":
                  msg = "缺少corpid参数";
                  break;
              case "41003":
                  msg = "缺少refresh_token参数";
                  break;
              case "41004":
                  msg = "缺少secret参数";
                  break;
              case "41005":
                  msg = "缺少多媒体文件数据";
                  break;
              case "41006":
                  msg = "缺少media_id参数";
                  break;
              case "41007":
                  msg = "缺少子菜单数据";
                  break;
              case "41008":
                  msg = "缺少oauth code";
                  break;
              case "41009":
                  msg = "缺少UserID";
                  break;
              case "41010":
                  msg = "缺少url";
                  break;
              case "41011":
                  msg = "缺少agentid";
                  break;
              case "41012":
                  msg = "缺少应用头像mediaid";
                  break;
              case "41013":
                  msg = "缺少应用名字";
                  break;
              case "41014":
                  msg = "缺少应用描述";
                  break;
              case "41015":
                  msg = "缺少Content";
                  break;
              case "41016":
                  msg = "缺少标题";
                  break;
              case "41017":
                  msg = "缺少标签ID";
                  break;
              case "41018":
                  msg = "缺少标签名字";
                  break;
              // The 42xxx codes report an expired token or code, such as access_token,
              // refresh_token, oauth_code or the plugin token.
              case "42001":
                  msg = "access_token超时";
                  break;
              case "42002":
                  msg = "refresh_token超时";
                  break;
              case "42003":
                  msg = "oauth_code超时";
                  break;
              case "42004":
                  msg = "插件token超时";
                  break;
              // The 43xxx codes report a precondition the request did not meet: HTTP method,
              // HTTPS, following, subscription or authorization.
              case "43001":
                  msg = "需要GET请求";
                  break;
              case "43002":
                  msg = "需要POST请求";
                  break;
              case "43003":
                  msg = "需要HTTPS";
                  break;
              case "43004":
                  msg = "需要接收者关注";
                  break;
              case "43005":
                  msg = "需要好友关系";
                  break;
              case "43006":
                  msg = "需要订阅";
                  break;
              case "43007":
                  msg = "需要授权";
                  break;
              case "43008":
                  msg = "需要支付授权";
                  break;
              case "43009":
                  msg = "需要员工已关注";
                  break;
              case "43010":
                  msg = "需要处于回调模式";
                  break;
              case "43011":
                  msg = "需要企业授权";
                  break;
              // The 44xxx codes report empty content: media file, POST body, news message or text
              // message.
              case "44001":
                  msg = "多媒体文件为空";
                  break;
              case "44002":
                  msg = "POST的数据包为空";
                  break;
              case "44003":
                  msg = "图文消息内容为空";
                  break;
              case "44004":
                  msg = "文本消息内容为空";
                  break;
              // The 45xxx codes report exceeded limits (sizes, lengths, counts, call frequency)
              // plus a few group and account rules.
              case "45001":
                  msg = "多媒体文件大小超过限制";
                  break;
              case "45002":
                  msg = "消息内容超过限制";
                  break;
              case "45003":
                  msg = "标题字段超过限制";
                  break;
              case "45004":
                  msg = "描述字段超过限制";
                  break;
              case "45005":
                  msg = "链接字段超过限制";
                  break;
              case "45006":
                  msg = "图片链接字段超过限制";
                  break;
              case "45007":
                  msg = "语音播放时间超过限制";
                  break;
              case "45008":
                  msg = "图文消息超过限制";
                  break;
              case "45009":
                  msg = "接口调用超过限制";
                  break;
              case "45010":
                  msg = "创建菜单个数超过限制";
                  break;
              case "45015":
                  msg = "回复时间超过限制";
                  break;
              case "45016":
                  msg = "系统分组，不允许修改";
                  break;
              case "45017":
                  msg = "分组名字过长";
                  break;
              case "45018":
                  msg = "分组数量超过上限";
                  break;
              case "45024":
                  msg = "账号数量超过上限";
                  break;
              case "45025":
                  msg = "每周只能对同用户邀请一次";
                  break;
              case "45026":
                  msg = "触发删除用户数的保护";
                  break;
              // The 46xxx codes report something that does not exist: media, menu version, menu
              // data or a staff member.
              case "46001":
                  msg = "不存在媒体数据";
                  break;
              case "46002":
                  msg = "不存在的菜单版本";
                  break;
              case "46003":
                  msg = "不存在的菜单数据";
                  break;
              case "46004":
                  msg = "不存在的员工";
                  break;
              // 47001 and 48002 each stand alone: a JSON/XML parse error and a disabled API.
              case "47001":
                  msg = "解析JSON/XML内容错误";
                  break;
              case "48002":
                  msg = "Api禁用";
                  break;
              // The 50xxx codes report authorization and status problems of the redirect URI, the
              // staff member, the application or the enterprise.
              case "50001":
                  msg = "redirect_uri未授权";
                  break;
              case "50002":
                  msg = "员工不在权限范围";
                  break;
              case "50003":
                  msg = "应用已停用";
                  break;
              case "50004":
                  msg = "员工状态不正确（未关注状态）";
                  break;
              case "50005":
                  msg = "企业已禁用";
                  break;
              // 60001 to 60017 cover department, application and tag management rules, such as
              // depth limits and what may not be deleted.
              case "60001":
                  msg = "部门长度不符合限制";
                  break;
              case "60002":
                  msg = "部门层级深度超过限制";
                  break;
              case "60003":
                  msg = "部门不存在";
                  break;
              case "60004":
                  msg = "父亲部门不存在";
                  break;
              case "60005":
                  msg = "不允许删除有成员的部门";
                  break;
              case "60006":
                  msg = "不允许删除有子部门的部门";
                  break;
              case "60007":
                  msg = "不允许删除根部门";
                  break;
              case "60008":
                  msg = "部门名称已存在";
                  break;
              case "60009":
                  msg = "部门名称含有非法字符";
                  break;
              case "60010":
                  msg = "部门存在循环关系";
                  break;
              case "60011":
                  msg = "管理员权限不足，（user/department/agent）无权限";
                  break;
              case "60012":
                  msg = "不允许删除默认应用";
                  break;
              case "60013":
                  msg = "不允许关闭应用";
                  break;
              case "60014":
                  msg = "不允许开启应用";
                  break;
              case "60015":
                  msg = "不允许修改默认应用可见范围";
                  break;
              case "60016":
                  msg = "不允许删除存在成员的标签";
                  break;
              case "60017":
                  msg = "不允许设置企业";
                  break;
              // The 601xx codes cover member fields: duplicate or invalid UserID, phone, email,
              // WeChat ID, name and gender, plus department IDs.
              case "60102":
                  msg = "UserID已存在";
                  break;
              case "60103":
                  msg = "手机号码不合法";
                  break;
              case "60104":
                  msg = "手机号码已存在";
                  break;
              case "60105":
                  msg = "邮箱不合法";
                  break;
              case "60106":
                  msg = "邮箱已存在";
                  break;
              case "60107":
                  msg = "微信号不合法";
                  break;
              case "60108":
                  msg = "微信号已存在";
                  break;
              case "60109":
                  msg = "QQ号已存在";
                  break;
              case "60110":
                  msg = "部门个数超出限制";
                  break;
              case "60111":
                  msg = "UserID不存在";
                  break;
              case "60112":
                  msg = "成员姓名不合法";
                  break;
              case "60113":
                  msg = "身份认证信息（微信号/手机/邮箱）不能同时为空";
                  break;
              case "60114":
                  msg = "性别不合法";
                  break;
              case "60118":
                  msg = "成员无有效邀请字段";
                  break;
              case "60123":
                  msg = "无效的部门id";
                  break;
              case "60124":
                  msg = "无效的父部门id";
                  break;
              // The negative -400xx codes describe callback signing and encryption failures
              // (signature, XML, AES, base64); the leading minus is part of the string that must
              // match.
              case "-40001":
                  msg = "签名验证错误";
                  break;
              case "-40002":
                  msg = "xml解析失败";
                  break;
              case "-40003":
                  msg = "sha加密生成签名失败";
                  break;
              case "-40004":
                  msg = "AESKey 非法";
                  break;
              case "-40005":
                  msg = "corpid 校验错误";
                  break;
              case "-40006":
                  msg = "AES 加密失败";
                  break;
              case "-40007":
                  msg = "AES 解密失败";
                  break;
              case "-40008":
                  msg = "解密后得到的buffer非法";
                  break;
              case "-40009":
                  msg = "base64加密失败";
                  break;
              case "-40010":
                  msg = "base64解密失败";
                  break;
              case "-40011":
                  msg = "生成xml失败";
                  break;
              // Any code not listed, including null, ends up as the empty string, which
              // GetMsgResult reads as having no local text and replaces with the reply's own
              // errmsg.
              default:
                  msg = "";
                  break;
          }
          return msg;
      }
    }
}
