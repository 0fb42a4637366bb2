/*
 * Runs the library's helpers against a test server for enterprise WeChat and checks both the
 * parsed replies and the texts the helpers turn errors into. Stand supplies the HTTP client, JSON
 * parsing through J, media upload, the outbox query and NewMember, which creates a member with a
 * random user id in department 2 so that each test works on its own members. Agent ids such as
 * 1000002 resolve to secrets through the WeiXin_Agent table, which TokenOfAnApp extends with a
 * row. The assembly disables test parallelization, so the tests run one after another against the
 * shared server.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Senparc.Weixin.Exceptions;
using WxHelper.Common;
using WxHelper.Model;
using Xunit;
using static WxHelper.Tests.Stand;

namespace WxHelper.Tests
{
    /// <summary>
    /// Tokens, members, sign-in, tags, menus, messages and tickets against the enterprise WeChat stand-in.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void TokenOfAnApp()
        {
            // GetToken finds the agent's secret and fetches a token. The no-cache token of another
            // agent differs from it, and the token is accepted for a jsapi ticket.
            string token = Common.Common.GetToken("1000002");
            Assert.False(string.IsNullOrEmpty(token));
            Assert.NotEqual(token, Common.Common.GetAccessTokenNoCache("2"));
            Assert.Equal(0, (int)J(WeiXinJsHelper.Create(token).Get_jsapi_ticket())["errcode"]);
            // With no agent id, GetToken still yields a token, and TagHelper.Create() without a
            // token can list tags.
            Assert.False(string.IsNullOrEmpty(Common.Common.GetToken()));
            Assert.NotNull(J(TagHelper.Create().ListTag())["taglist"]);
            // For this value, GetAppSecret returns its argument as given.
            Assert.Equal("stub-contacts-secret", Common.Common.GetAppSecret("stub-contacts-secret"));

            // Adds agent 1000009 with a secret the server refuses; GetToken then throws
            // ErrorJsonResultException carrying errcode 40001 rather than returning an empty
            // token.
            DBHelp.ExecuteNonQuery("INSERT INTO [WeiXin_Agent] ([ID], [AgentID], [Secret]) VALUES (9, 1000009, 'revoked-secret')");
            ErrorJsonResultException ex = Assert.Throws<ErrorJsonResultException>(() => Common.Common.GetToken("1000009"));
            Assert.Equal(40001, ex.JsonResult.errcode);
            // A bad token in a member call does not throw: the server's JSON with 40014 is
            // returned.
            Assert.Equal(40014, (int)J(UserHelper.Create(null, "not-a-token").GetUser("zhangsan"))["errcode"]);
        }

        [Fact]
        public void MembersCreatedChangedListedAndDeleted()
        {
            UserHelper users = UserHelper.Create("1000002");
            string id = NewMember();
            UserInfo same = new UserInfo { userid = id, name = "重复", department = new[] { 1 } };
            // Creating a second member with an existing userid gives 60102.
            Assert.Equal(60102, (int)J(users.CreateUser(JSONHelper.GetJson(same)))["errcode"]);

            UpUser update = new UpUser { userid = id, name = "张三丰", department = new[] { 2 }, position = "主管", enable = 1 };
            Assert.Equal(0, (int)J(users.UpdateUser(JSONHelper.GetJson(update)))["errcode"]);
            JObject user = J(users.GetUser(id));
            Assert.Equal("张三丰", (string)user["name"]);
            // After an update with enable 1, the member reports status 4; authsucc then moves it
            // to status 1.
            Assert.Equal(4, (int)user["status"]);
            Assert.Equal(0, (int)J(users.authsucc(id))["errcode"]);
            Assert.Equal(1, (int)J(users.GetUser(id))["status"]);

            // The member is in department 2 with status 1. It is listed when the last argument is
            // "1" but not "4", and under department 1 only when the second argument is "1".
            Assert.Contains(id, UserIds(users.CetListUser("2", "0", "1")));
            Assert.Contains(id, UserIds(users.GetList("1", "1", "0")));
            Assert.DoesNotContain(id, UserIds(users.GetList("1", "0", "0")));
            Assert.DoesNotContain(id, UserIds(users.CetListUser("2", "0", "4")));

            // The invite succeeds for the real member and names the unknown ghost id in
            // invaliduser.
            JObject invite = J(users.Send("{\"touser\":[\"" + id + "\",\"ghost\"]}"));
            Assert.Equal(0, (int)invite["errcode"]);
            Assert.Contains("ghost", invite["invaliduser"].ToString());

            Assert.Equal(0, (int)J(users.DeleteUser(id))["errcode"]);
            // Once deleted, the member reads back as 60111.
            Assert.Equal(60111, (int)J(users.GetUser(id))["errcode"]);

            string a = NewMember(), b = NewMember();
            // BatchDelete removes both ids in one call, and neither appears in the list
            // afterwards.
            Assert.Equal(0, (int)J(users.BatchDelete(JSONHelper.GetJson(new Useridlist { useridlist = new[] { a, b } })))["errcode"]);
            Assert.Empty(UserIds(users.GetList("1", "1", "0")).Intersect(new[] { a, b }));
        }

        [Fact]
        public async System.Threading.Tasks.Task SignInByOAuth2GivesTheUserId()
        {
            string id = NewMember();
            string url = new OAuth2Helper().OAuch2("https://hr.example.com/wx/login?from=menu", Common.Common.GetCorpId());
            // Stand's client does not follow redirects, so the 302 and its Location header can be
            // read. The userid parameter goes before the #wechat_redirect fragment so the server
            // knows which member signs in.
            var reply = await Client.GetAsync(url.Replace("#wechat_redirect", "&userid=" + id + "#wechat_redirect"));
            Assert.Equal(HttpStatusCode.Found, reply.StatusCode);
            string location = reply.Headers.Location.ToString();
            // The code is joined with & because the return URL already has a query string.
            Assert.StartsWith("https://hr.example.com/wx/login?from=menu&code=", location);

            UserHelper users = UserHelper.Create("1000002");
            string code = Regex.Match(location, "code=([^&#]+)").Groups[1].Value;
            Assert.Equal(id, users.GetUserInfo(code).UserId);
            // A code works once; using it again throws with 40029.
            Assert.Equal(40029, Assert.Throws<ErrorJsonResultException>(() => users.GetUserInfo(code)).JsonResult.errcode);
        }

        [Fact]
        public void TagsAndTheirMembers()
        {
            TagHelper tags = TagHelper.Create(Common.Common.GetToken("1000002"));
            // A random tag name keeps runs from colliding with tags left by earlier ones.
            string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string tagid = J(tags.CreateTag(JSONHelper.GetJson(new CreateTag { tagname = name })))["tagid"].ToString();
            // CreateTag returns raw JSON with tagid on success, but the mapped text for 40071 when
            // the name is already taken.
            Assert.Equal(MsgHelper.GetMsg("40071"), tags.CreateTag(JSONHelper.GetJson(new CreateTag { tagname = name })));
            Assert.Equal("请求成功", tags.UpdateTag(JSONHelper.GetJson(new Tag { tagid = tagid, tagname = name + "新" })));

            string member = NewMember();
            string added = tags.AddTagUsers(JSONHelper.GetJson(new UserTag { tagid = tagid, userlist = new[] { member, "ghost" } }));
            // Adding an unknown user still succeeds for the real member and lists ghost as failed.
            Assert.StartsWith("请求成功,以下人员发送失败：ghost", added);
            JObject tag = J(tags.GetTag(tagid));
            Assert.Equal(name + "新", (string)tag["tagname"]);
            Assert.Equal(member, (string)tag["userlist"].Single()["userid"]);
            Assert.Contains(J(tags.ListTag())["taglist"], t => t["tagid"].ToString() == tagid);

            Assert.Equal("请求成功", tags.DelTagUsers(JSONHelper.GetJson(new UserTag { tagid = tagid, userlist = new[] { member } })));
            Assert.Empty(J(tags.GetTag(tagid))["userlist"]);
            Assert.Equal("请求成功", tags.DeleteTag(tagid));
            // After deletion, GetTag returns the mapped text for 40068 instead of JSON.
            Assert.Equal(MsgHelper.GetMsg("40068"), tags.GetTag(tagid));
        }

        [Fact]
        public void MenuStoredReadAndRemoved()
        {
            MenuHelper menus = MenuHelper.Create(1000002);
            Menu menu = new Menu
            {
                button = new[]
                {
                    new btn { type = "click", name = "今日", key = "V1001_TODAY" },
                    new btn { name = "菜单", sub_button = new[] { new btn { type = "view", name = "搜索", url = "https://www.example.com/" } } }
                }
            };
            Assert.Equal("请求成功", menus.CreateMenu(JSONHelper.GetJson(menu)));
            JObject stored = J(menus.QueryMenu());
            Assert.Equal("搜索", (string)stored["button"][1]["sub_button"][0]["name"]);
            // Agent 1000003 has no menu, so its query gives the text for 46003, as the first
            // agent's query does after DeleteMenu.
            Assert.Equal(MsgHelper.GetMsg("46003"), MenuHelper.Create(1000003).QueryMenu());
            Assert.Equal("请求成功", menus.DeleteMenu());
            Assert.Equal(MsgHelper.GetMsg("46003"), menus.QueryMenu());

            Menu four = new Menu { button = Enumerable.Range(1, 4).Select(i => new btn { type = "click", name = "B" + i, key = "K" + i }).ToArray() };
            // Four top-level buttons are refused with this text.
            Assert.Equal("不合法的按钮个数", menus.CreateMenu(JSONHelper.GetJson(four)));
        }

        [Fact]
        public void MessagesOfEachModelReachTheOutbox()
        {
            string member = NewMember();
            MessageForPushDataHelper push = MessageForPushDataHelper.Create("1000002");
            TextMsgDataForPush text = new TextMsgDataForPush { touser = member + "|ghost1|ghost2", msgtype = MessageForPush.TextMsg, agentid = "1000002", text = new TextMsg { content = "明天9点开会" } };
            // The two unknown ids are reported after the success text along with errmsg ok. An
            // empty content is then refused with 44004.
            Assert.Equal("请求成功,以下人员发送失败：ghost1,ghost2原因：ok", push.Send(text.ToString()));
            text.touser = member;
            text.text.content = "";
            Assert.Equal(MsgHelper.GetMsg("44004"), push.Send(text.ToString()));

            // The uploaded bytes begin with a PNG header, and the one media id is reused for every
            // media message.
            string media = Upload("photo.png", new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            // The nested initializers set fields on objects that the message classes already
            // create, so each type must construct its own content member.
            ImageMsgDataForPush image = new ImageMsgDataForPush { image = { media_id = media } };
            VoiceMsgDataForPush voice = new VoiceMsgDataForPush { voice = { media_id = media } };
            VideoMsgDataForPush video = new VideoMsgDataForPush { video = { media_id = media, title = "培训" } };
            FileMsgDataForPush file = new FileMsgDataForPush { file = { media_id = media } };
            NewsMsgDataForPush news = new NewsMsgDataForPush();
            news.news.articles.Add(new NewsMsgDataItemForPush { title = "通知", url = "https://www.example.com/n" });
            MpNewsMsgDataForPush mpnews = new MpNewsMsgDataForPush();
            mpnews.mpnews.articles.Add(new MpNewsMsgDataItemForPush { title = "公告", thumb_media_id = media, content = "<p>内容</p>" });
            (MessageForPush msg, string type)[] all = { (image, "image"), (voice, "voice"), (video, "video"), (file, "file"), (news, "news"), (mpnews, "mpnews") };
            // Each message gets the member, its type name and the agent before it is sent.
            foreach (var (msg, type) in all)
            {
                msg.touser = member;
                msg.msgtype = type;
                msg.agentid = "1000002";
                Assert.Equal("请求成功", push.Send(msg.ToString()));
            }
            JArray outbox = Outbox(member);
            // The outbox lists messages in send order. The empty text refused earlier is absent,
            // so only seven entries remain.
            Assert.Equal(new[] { "text", "image", "voice", "video", "file", "news", "mpnews" }, outbox.Select(m => (string)m["msgtype"]));
            Assert.Equal("明天9点开会", (string)outbox[0]["text"]["content"]);
            Assert.Equal("公告", (string)outbox[6]["mpnews"]["articles"][0]["title"]);

            file.file.media_id = "no-such-media";
            // An unknown media id gives 40007, and an unknown msgtype such as music gives 40008.
            Assert.Equal(MsgHelper.GetMsg("40007"), push.Send(file.ToString()));
            file.msgtype = "music";
            Assert.Equal(MsgHelper.GetMsg("40008"), push.Send(file.ToString()));
        }

        [Fact]
        public void JsTicketsForTheToken()
        {
            WeiXinJsHelper js = WeiXinJsHelper.Create(Common.Common.GetToken("1000002"));
            // The replies are parsed into callback models whose errcode and expires_in are
            // strings.
            WeiXinJsapi_ticketCallBack jsapi = JSONHelper.ParseFormJson<WeiXinJsapi_ticketCallBack>(js.Get_jsapi_ticket());
            WeiXinJsCallBack contact = JSONHelper.ParseFormJson<WeiXinJsCallBack>(js.get_ticket());
            Assert.Equal("0", jsapi.errcode);
            Assert.Equal("0", contact.errcode);
            Assert.False(string.IsNullOrEmpty(jsapi.ticket));
            // The jsapi ticket and the contact ticket differ, and the contact ticket lasts 7200
            // seconds.
            Assert.NotEqual(jsapi.ticket, contact.ticket);
            Assert.Equal("7200", contact.expires_in);
        }
    }
}
