/*
 * Walks one app's access token through the helpers in order: fetch the token for agent 1000002,
 * create a member, create a tag and add that member to it, push the member a text message, then
 * read the tag back. Each step prints the raw JSON reply.
 */
using System;
using WxHelper.Common;
using WxHelper.Model;

namespace WxHelper.Example
{
    /// <summary>
    /// 按HR程序的用法调用WxHelper：取应用的token，新建成员，新建标签并加入成员，发送文本消息，读回标签成员
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            string token = Common.Common.GetToken("1000002");
            Console.WriteLine("应用的access_token: " + token);

            UserInfo user = new UserInfo { userid = "zhangsan", name = "张三", department = new[] { 2 }, position = "人事专员", gender = 1 };
            Console.WriteLine("新建成员: " + UserHelper.Create(null, token).CreateUser(JSONHelper.GetJson(user)));

            TagHelper tags = TagHelper.Create(token);
            string created = tags.CreateTag(JSONHelper.GetJson(new CreateTag { tagname = "新员工" }));
            Console.WriteLine("新建标签: " + created);
            // The new tag's id comes only from this create reply, and both AddTagUsers and GetTag
            // below reuse this same tagid string.
            string tagid = JSONHelper.ParseFormJson<Tag>(created).tagid;
            Console.WriteLine("加入标签: " + tags.AddTagUsers(JSONHelper.GetJson(new UserTag { tagid = tagid, userlist = new[] { user.userid } })));

            TextMsgDataForPush text = new TextMsgDataForPush { touser = user.userid, msgtype = MessageForPush.TextMsg, agentid = "1000002", text = new TextMsg { content = "张三，欢迎加入！" } };
            Console.WriteLine("发送消息: " + MessageForPushDataHelper.Create(null, token).Send(text.ToString()));

            Console.WriteLine("标签成员: " + tags.GetTag(tagid));
        }
    }
}
