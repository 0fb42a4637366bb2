using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WxHelper.Common;
using WxHelper.Model;
using Xunit;

// The server tests share one stand-in whose batch jobs replace all members, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WxHelper.Tests
{
    /// <summary>
    /// What the tests do beside the library: read the enterprise WeChat stand-in's own paths, upload media, make members.
    /// </summary>
    internal static class Stand
    {
        internal static readonly HttpClient Client = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false,
            ServerCertificateCustomValidationCallback = (m, c, ch, e) => true
        });

        internal static JObject J(string json)
        {
            return JObject.Parse(json);
        }

        internal static JObject Get(string pathAndQuery)
        {
            return J(Client.GetStringAsync("https://qyapi.weixin.qq.com" + pathAndQuery).Result);
        }

        internal static JArray Outbox(string userid)
        {
            return (JArray)Get("/stub/messages?touser=" + userid)["messages"];
        }

        internal static string Upload(string fileName, byte[] content)
        {
            MultipartFormDataContent form = new MultipartFormDataContent { { new ByteArrayContent(content), "media", fileName } };
            string url = "https://qyapi.weixin.qq.com/cgi-bin/media/upload?type=file&access_token=" + Common.Common.GetToken("1000002");
            return (string)J(Client.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result)["media_id"];
        }

        /// <summary>Where CsvHelper writes fileName: the ResourcePathWX setting's TempFile/ folder, made here as the HR program's install has it.</summary>
        internal static string TempFile(string fileName)
        {
            string folder = MyHRBLL.Pub.WebParams.GetParamValueByName("ResourcePathWX") + "TempFile/";
            System.IO.Directory.CreateDirectory(folder);
            return folder + fileName;
        }

        internal static string NewMember(string name = "张三")
        {
            string userid = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            UserInfo info = new UserInfo { userid = userid, name = name, department = new[] { 2 }, position = "专员", gender = 1 };
            Assert.Equal(0, (int)J(UserHelper.Create("1000002").CreateUser(JSONHelper.GetJson(info)))["errcode"]);
            return userid;
        }

        internal static string[] UserIds(string listReply)
        {
            return J(listReply)["userlist"].Select(u => (string)u["userid"]).ToArray();
        }
    }
}
