/*
 * xUnit tests that drive the batch, suite and callback helpers end to end against endpoints
 * reached through Stand. A batch test writes rows with CsvHelper, uploads the file for a media_id,
 * starts the job, then reads its outcome by jobid. It then checks members through UserHelper. The
 * suite test chains suite token, pre-auth code, an install step and permanent code. The callback
 * test takes signed payloads from /stub/callback and hands them to SystemHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DotNet.Common.Util;
using Newtonsoft.Json.Linq;
using WxHelper.Common;
using Xunit;
using static WxHelper.Tests.Stand;

namespace WxHelper.Tests
{
    /// <summary>
    /// Batch jobs fed by CsvHelper's files, the suite's codes and the callbacks, against the enterprise WeChat stand-in.
    /// </summary>
    public class BatchSuiteCallbackTests
    {
        /// <summary>
        /// SaveAsCSV gets only the file name, yet the bytes are read from Stand.TempFile(fileName),
        /// so both must resolve to the same path; Upload's reply is used as the media_id.
        /// </summary>
        private static string UploadCsv<T>(string fileName, IList<T> rows) where T : class, new()
        {
            string path = Stand.TempFile(fileName);
            Assert.True(CsvHelper.SaveAsCSV(fileName, rows));
            return Upload(fileName, File.ReadAllBytes(path));
        }

        /// <summary>
        /// Two parses: the job reply gives a jobid, Getresult fetches that job's outcome (through
        /// proxyAddress when one is given), and that outcome is parsed as T.
        /// </summary>
        private static T Result<T>(AsynHelper asyn, string jobReply, string proxyAddress = "")
        {
            return JSONHelper.ParseFormJson<T>(asyn.Getresult(JSONHelper.ParseFormJson<AsynCallbackMsg>(jobReply).jobid, proxyAddress));
        }

        /// <summary>Calls through a proxy listening on localhost (a host name without a dot, and a port) and returns the path it was asked for.</summary>
        private static string ThroughLocalProxy(Func<int, string> call)
        {
            // Port 0 lets the OS choose a free loopback port; it is released at once so
            // HttpListener can take the same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using HttpListener proxy = new HttpListener();
            proxy.Prefixes.Add("http://localhost:" + port + "/");
            proxy.Start();
            // Listening starts before the call runs on another thread, so the request cannot be
            // missed; the canned reply carries jobid "proxied" to show it came through this
            // listener.
            Task<HttpListenerContext> asked = proxy.GetContextAsync();
            Task<string> reply = Task.Run(() => call(port));
            Assert.True(asked.Wait(TimeSpan.FromSeconds(10)), "the proxy was not used");
            asked.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"errcode\":0,\"errmsg\":\"ok\",\"jobid\":\"proxied\"}"));
            asked.Result.Response.Close();
            // reply.Result waits for the helper's call to finish, which it can only do after the
            // response above was closed.
            Assert.Contains("proxied", reply.Result);
            return asked.Result.Request.Url.AbsolutePath;
        }

        [Fact]
        public void MembersReplacedSyncedAndInvitedFromCsv()
        {
            AsynHelper asyn = AsynHelper.Create(Common.Common.GetToken("1000002"));
            UserHelper users = UserHelper.Create("1000002");
            // This member exists before the replace; after the replace and sync its lookup must
            // give errcode 60111 rather than a member.
            string old = NewMember();
            string a = "csv" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string media = UploadCsv("replace.csv", new List<WxClient.Common.UserModel> { new WxClient.Common.UserModel { 姓名 = "赵六", 帐号 = a, 所在部门 = "1,2", 职位 = "会计" } });
            // Replace with a one-row file: afterward only account a is listed, and its 所在部门 "1,2"
            // must come back as departments 1 and 2.
            sync_userGetresultInfo replaced = Result<sync_userGetresultInfo>(asyn, asyn.Replaceuser(JSONHelper.GetJson(new AsynUser { media_id = media })));
            Assert.Equal("replace_user", replaced.type);
            Assert.Equal(a, replaced.result.Single().userid);
            Assert.Equal(new[] { a }, UserIds(users.GetList("1", "1", "0")));
            Assert.Equal(new[] { 1, 2 }, J(users.GetUser(a))["department"].Select(d => (int)d));

            // Sync, unlike replace, keeps a and adds b; b's address "北京,朝阳" must come back whole,
            // so a comma inside a field survives the CSV.
            string b = a + "b";
            media = UploadCsv("sync.csv", new List<WxClient.Model.UserModel> { new WxClient.Model.UserModel { 姓名 = "钱七", 帐号 = b, 所在部门 = "2", 地址 = "北京,朝阳" } });
            sync_userGetresultInfo synced = Result<sync_userGetresultInfo>(asyn, asyn.Syncuser(JSONHelper.GetJson(new AsynUser { media_id = media })));
            Assert.Equal(0, synced.result.Single().errcode);
            Assert.Equal(new[] { a, b }, UserIds(users.GetList("1", "1", "0")).OrderBy(u => u));
            Assert.Equal("北京,朝阳", (string)J(users.GetUser(b))["address"]);
            Assert.Equal(60111, (int)J(users.GetUser(old))["errcode"]);

            // Invitees are joined with '|'; ghost is no member, so its entry must carry a nonzero
            // errcode while a gets 0 in the same job.
            invite_userGetresultInfo invited = Result<invite_userGetresultInfo>(asyn, asyn.Inviteuser(JSONHelper.GetJson(new InviteuserModel { touser = a + "|ghost" })));
            Assert.Equal("invite_user", invited.type);
            Assert.Equal(0, invited.result.Single(r => r.userid == a).errcode);
            Assert.NotEqual(0, invited.result.Single(r => r.userid == "ghost").errcode);

            // An https base URL passed as proxy must work like a direct call: the replace runs
            // with the sync file, so only b remains, and its result is fetched the same way.
            string proxy = "https://qyapi.weixin.qq.com/";
            Assert.Equal("replace_user", Result<GetresultInfo>(asyn, asyn.Replaceuser(JSONHelper.GetJson(new AsynUser { media_id = media }), proxy), proxy).type);
            Assert.Equal(new[] { b }, UserIds(users.GetList("1", "1", "0")));
            // The request that reaches the local listener asks for /cgi-bin/batch/replaceuser, so
            // the helper must append the API path to the base given as proxy.
            Assert.Equal("/cgi-bin/batch/replaceuser", ThroughLocalProxy(port => asyn.Replaceuser("{}", "http://localhost:" + port)));
            Assert.Equal(40007, (int)J(asyn.Syncuser(JSONHelper.GetJson(new AsynUser { media_id = "no-such-media" })))["errcode"]);
        }

        [Fact]
        public void DepartmentsReplacedFromCsv()
        {
            AsynHelper asyn = AsynHelper.Create(Common.Common.GetToken("1000002"));
            string media = UploadCsv("parties.csv", new List<WxClient.Model.DeptModel>
            {
                new WxClient.Model.DeptModel { 部门名称 = "总部", 部门ID = "1", 父部门ID = "0", 排序 = 1 },
                new WxClient.Model.DeptModel { 部门名称 = "人事部", 部门ID = "2", 父部门ID = "1", 排序 = 1 },
                new WxClient.Model.DeptModel { 部门名称 = "财务部", 部门ID = "3", 父部门ID = "1", 排序 = 2 }
            });
            // Party 3 must come back with action 1 and every party with errcode 0; listing
            // department 3 afterward must also give errcode 0.
            replace_partyGetresultInfo result = Result<replace_partyGetresultInfo>(asyn, asyn.Replaceparty(JSONHelper.GetJson(new AsynDept { media_id = media })));
            Assert.Equal("replace_party", result.type);
            Assert.Equal(1, result.result.Single(p => p.partyid == 3).action);
            Assert.All(result.result, p => Assert.Equal(0, p.errcode));
            Assert.Equal(0, (int)J(UserHelper.Create("1000002").GetList("3", "0", "0"))["errcode"]);
        }

        [Fact]
        public void SuiteTokenPreAuthAndPermanentCodes()
        {
            // Order matters: the suite token must be set on AccessToken before get_pre_auth_code,
            // /stub/install turns the pre-auth code into an auth_code, and that code is exchanged
            // for the permanent code.
            ServiceHelper service = new ServiceHelper();
            string suite = "{\"suite_id\":\"wwstubsuite0001\",\"suite_secret\":\"stub-suite-secret\",\"suite_ticket\":\"stub-suite-ticket\"}";
            service.AccessToken = (string)J(service.get_suite_token(suite))["suite_access_token"];
            string preAuthCode = (string)J(service.get_pre_auth_code("{\"suite_id\":\"wwstubsuite0001\"}"))["pre_auth_code"];
            string authCode = (string)Get("/stub/install?pre_auth_code=" + preAuthCode)["auth_code"];
            string body = "{\"suite_id\":\"wwstubsuite0001\",\"auth_code\":\"" + authCode + "\"}";
            JObject permanent = J(service.get_permanent_code(body));
            Assert.False(string.IsNullOrEmpty((string)permanent["permanent_code"]));
            Assert.Equal(Common.Common.GetCorpId(), (string)permanent["auth_corp_info"]["corpid"]);
            // Exchanging the same auth_code again must give no permanent_code, so the code works
            // only once.
            Assert.DoesNotContain("permanent_code", service.get_permanent_code(body));
            // A wrong secret must give the text MsgHelper maps for 40001 rather than raw JSON.
            Assert.Equal(MsgHelper.GetMsg("40001"), service.get_suite_token(suite.Replace("stub-suite-secret", "wrong")));
        }

        [Fact]
        public void CallbackCheckedDecryptedAndAnswered()
        {
            // The check endpoint signs and encrypts "echo-8d1f" for agent 1000002; CheckSignature
            // must return true and put the plain echostr in reply.
            SystemHelper helper = SystemHelper.Create("1");
            JObject check = Get("/stub/callback?agentid=1000002&echostr=echo-8d1f");
            string reply = null;
            Assert.True(helper.CheckSignature(helper.token, (string)check["msg_signature"], (string)check["timestamp"], (string)check["nonce"],
                helper.CorD, helper.EncodingAESKey, (string)check["echostr"], ref reply));
            Assert.Equal("echo-8d1f", reply);

            string member = NewMember();
            JObject text = Get($"/stub/callback?agentid=1000002&msgtype=text&from={member}&content={Uri.EscapeDataString("我要请假")}");
            // sesw must turn the posted payload into plain message XML; with SystemHelper 2's
            // settings the same payload must give an empty string, not an exception.
            string xml = helper.sesw((string)text["msg_signature"], (string)text["timestamp"], (string)text["nonce"], (string)text["xml"]);
            Assert.Contains("<Content><![CDATA[我要请假]]></Content>", xml);
            Assert.Equal("", SystemHelper.Create("2").sesw((string)text["msg_signature"], (string)text["timestamp"], (string)text["nonce"], (string)text["xml"]));
            // Answering the text message must put one fixed notice in the sender's outbox; the
            // click event below must add nothing, so the outbox still holds one.
            helper.ResponseMsg(xml);
            Assert.Equal("目前还没有开放回复功能,敬请谅解!", (string)Outbox(member).Single()["text"]["content"]);

            JObject click = Get($"/stub/callback?agentid=1000002&msgtype=event&from={member}&event=click&eventkey=K1");
            string eventXml = helper.sesw((string)click["msg_signature"], (string)click["timestamp"], (string)click["nonce"], (string)click["xml"]);
            Assert.Contains("<EventKey><![CDATA[K1]]></EventKey>", eventXml);
            helper.ResponseMsg(eventXml);
            Assert.Single(Outbox(member));
        }
    }
}
