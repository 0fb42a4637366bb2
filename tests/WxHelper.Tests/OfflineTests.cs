/*
 * Checks helpers that need no server: MD5 hashing, the mapping of reply codes to texts, CSV
 * export, result objects, decryption of enterprise WeChat callbacks and the rendering of push
 * messages to JSON. The callback test builds its own ciphertext with Encrypt and its own
 * signatures with Sign, so the library's decrypt path is checked against an independent encoder.
 * CSV export goes through Export, which reads the file back from the folder that Stand.TempFile
 * gives. The SetXml test rewrites a file in the output folder and restores it in a finally block,
 * so later runs see its old content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using DotNet.Common.Util;
using WxHelper.Common;
using WxHelper.Model;
using Xunit;

namespace WxHelper.Tests
{
    /// <summary>
    /// Jobs that need no server: MD5, reply texts, CSV export, results, callback crypto, message JSON, SetXml.xml.
    /// </summary>
    public class OfflineTests
    {
        [Fact]
        public void Md5IsLowerCaseHexOfUtf8()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Common.Common.GetMD5("abc"));
            // Hashing Chinese text shows that GetMD5 encodes its input as UTF-8 and lowercases the
            // hex, matching the framework's MD5 over the same bytes.
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("企业微信"))).ToLower(), Common.Common.GetMD5("企业微信"));
        }

        [Fact]
        public void ReplyTexts()
        {
            Assert.Equal("不合法的access_token", MsgHelper.GetMsg("40014"));
            Assert.Equal("签名验证错误", MsgHelper.GetMsg("-40001"));
            // GetMsg looks up a code string and yields an empty string for an unknown code such as
            // 99999, whereas GetMsgResult falls back to the server's own errmsg.
            Assert.Equal("", MsgHelper.GetMsg("99999"));
            Assert.Equal("请求成功", MsgHelper.GetMsgResult("{\"errcode\":0,\"errmsg\":\"ok\"}"));
            Assert.Equal("UserID已存在", MsgHelper.GetMsgResult("{\"errcode\":60102,\"errmsg\":\"userid existed\"}"));
            Assert.Equal("server text", MsgHelper.GetMsgResult("{\"errcode\":99999,\"errmsg\":\"server text\"}"));
            // With a non-empty invaliduser, the pipe-separated ids are rejoined with commas and
            // the server's errmsg follows 原因：; an empty invaliduser gives the plain success text.
            Assert.Equal("请求成功,以下人员发送失败：u1,u2原因：ok",
                MsgHelper.GetMsgResult("{\"errcode\":0,\"errmsg\":\"ok\",\"invaliduser\":\"u1|u2\"}"));
            Assert.Equal("请求成功", MsgHelper.GetMsgResult("{\"errcode\":0,\"errmsg\":\"ok\",\"invaliduser\":\"\"}"));
            // A reply without errcode, or a success reply carrying data such as taglist, comes
            // back unchanged, so callers can still parse it as JSON.
            string noErrcode = "{\"ticket\":\"t\"}";
            Assert.Equal(noErrcode, MsgHelper.GetMsgResult(noErrcode));
            string withData = "{\"errcode\":0,\"errmsg\":\"ok\",\"taglist\":[{\"tagid\":1,\"tagname\":\"a\"}]}";
            Assert.Equal(withData, MsgHelper.GetMsgResult(withData));
        }

        /// <summary>
        /// Plain model for the generic path of SaveAsCSV; the expected output has Name and Pay
        /// columns but no Id column.
        /// </summary>
        public class Staff
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public decimal Pay { get; set; }
        }

        private static string Export<T>(string fileName, IList<T> list) where T : class, new()
        {
            // SaveAsCSV takes only a file name, so the written file is found through
            // Stand.TempFile; writing "old" first shows that the export replaces an existing file
            // instead of appending to it.
            string path = Stand.TempFile(fileName);
            File.WriteAllText(path, "old");
            Assert.True(CsvHelper.SaveAsCSV(fileName, list));
            return File.ReadAllText(path);
        }

        [Fact]
        public void CsvExportOfEachModel()
        {
            string users = Export("users.csv", new List<WxClient.Common.UserModel>
            {
                new WxClient.Common.UserModel { 姓名 = "张三", 帐号 = "zhangsan", 所在部门 = "1,2", 职位 = " 经理 " }
            });
            // Headers follow the properties in order, and missing values are empty. A value
            // holding a comma is quoted, and the padded " 经理 " is written trimmed.
            Assert.Equal("姓名,帐号,微信号,手机号,邮箱,所在部门,职位\r\n张三,zhangsan,,,,\"1,2\",经理\r\n".Replace("\r\n", Environment.NewLine), users);

            string full = Export("fullusers.csv", new List<WxClient.Model.UserModel>
            {
                new WxClient.Model.UserModel { 姓名 = "李四", 帐号 = "lisi", 地址 = "路\"1\",号", 排序 = "3" }
            });
            // Splitting on Environment.NewLine works here because no value holds a line break.
            string[] lines = full.Split(Environment.NewLine);
            Assert.Equal("姓名,帐号,微信号,手机号,邮箱,企业邮箱,所在部门,职位,座机,性别,别名,地址,是否部门内领导,排序,禁用", lines[0]);
            // The address 路"1",号 has both a quote and a comma, so each quote is doubled and the
            // whole field is quoted: "路""1"",号".
            Assert.Equal("李四,lisi,,,,,,,,,,\"路\"\"1\"\",号\",,3,", lines[1]);

            string depts = Export("depts.csv", new List<WxClient.Model.DeptModel>
            {
                new WxClient.Model.DeptModel { 部门名称 = "人事部", 部门ID = "2", 父部门ID = "1", 排序 = 0 }
            });
            // An int field of 0 is written as 0 rather than left empty.
            Assert.Equal("部门名称,部门ID,父部门ID,排序" + Environment.NewLine + "人事部,2,1,0" + Environment.NewLine, depts);

            string staff = Export("staff.csv", new List<Staff> { new Staff { Id = 7, Name = "a \"b\"", Pay = 12.34m }, new Staff { Name = "c\nd" } });
            // A value with a line feed is quoted, with the line feed kept inside the quotes. The
            // unset Pay prints as 0, and 12.34m keeps its two decimals.
            Assert.Equal("Name,Pay" + Environment.NewLine + "\"a \"\"b\"\"\",12.34" + Environment.NewLine + "\"c\nd\",0" + Environment.NewLine, staff);
        }

        [Fact]
        public void ResultsAndErrors()
        {
            BasicResult ok = BasicResult.GetSuccess();
            Assert.True(ok.IsSuccess);
            Assert.Equal("完成", ok.ErrMsg);
            // GetFailed sets ErrCode to -1 and joins the message, a line feed, 发生异常： and the
            // exception's message; with no exception, the message still ends in the line feed.
            BasicResult failed = BasicResult.GetFailed("保存失败", new InvalidOperationException("磁盘已满"));
            Assert.False(failed.IsSuccess);
            Assert.Equal(-1, failed.ErrCode);
            Assert.Equal("保存失败\n发生异常：磁盘已满", failed.ErrMsg);
            Assert.Equal("保存失败\n", BasicResult.GetFailed("保存失败").ErrMsg);
            // WxException takes its ErrCode and Message from the failed result.
            WxException ex = new WxException(failed);
            Assert.Equal(-1, ex.ErrCode);
            Assert.Equal(failed.ErrMsg, ex.Message);
        }

        /// <summary>
        /// The key is 43 Base64 characters; Encrypt appends "=" so it decodes to 32 bytes, an
        /// AES-256 key whose first 16 bytes also serve as the IV.
        /// </summary>
        internal const string AesKey = "jWaGi1cf9iCvKQrPAlJpGcgo8JC8bnEo3jzmA2v6E8H";
        internal const string CorpId = "wwtestcorp";

        /// <summary>Encrypts as the enterprise WeChat server does for a callback.</summary>
        internal static string Encrypt(string key, string corpId, string msg)
        {
            byte[] aesKey = Convert.FromBase64String(key + "=");
            byte[] body = Encoding.UTF8.GetBytes(msg);
            // Plaintext layout: 16 random bytes, the body length as 4 big-endian bytes, the body,
            // then the corp id, which the decrypting side compares with its own.
            List<byte> plain = new List<byte>(RandomNumberGenerator.GetBytes(16));
            plain.AddRange(new[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length });
            plain.AddRange(body);
            plain.AddRange(Encoding.UTF8.GetBytes(corpId));
            // Pads to a multiple of 32 with pad copies of the byte pad, so pad runs from 1 to 32
            // and a full block is added when the length already fits. For "1234567890" with
            // "wwtestcorp", 16+4+10+10=40 bytes get 24 bytes of 24, giving 64.
            int pad = 32 - plain.Count % 32;
            for (int i = 0; i < pad; i++)
            {
                plain.Add((byte)pad);
            }
            using Aes aes = Aes.Create();
            aes.Key = aesKey;
            // PaddingMode.None is used because the padding was added by hand above.
            return Convert.ToBase64String(aes.EncryptCbc(plain.ToArray(), aesKey[..16], PaddingMode.None));
        }

        internal static string Sign(params string[] parts)
        {
            // Ordinal sorting makes the signature independent of argument order; the sorted
            // strings are concatenated and hashed with SHA-1 into lowercase hex.
            Array.Sort(parts, string.CompareOrdinal);
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Concat(parts)))).ToLower();
        }

        [Fact]
        public void CallbackUrlCheckAndMessageDecrypt()
        {
            SystemHelper helper = new SystemHelper { token = "tok", EncodingAESKey = AesKey, CorD = CorpId };
            string echo = Encrypt(AesKey, CorpId, "1234567890");
            string reply = null;
            // With a matching signature, CheckSignature decrypts the echo string into reply. The
            // next call signs a different timestamp from the one passed, so the check fails.
            Assert.True(helper.CheckSignature("tok", Sign("tok", "1700000000", "n1", echo), "1700000000", "n1", CorpId, AesKey, echo, ref reply));
            Assert.Equal("1234567890", reply);
            Assert.False(helper.CheckSignature("tok", Sign("tok", "1700000001", "n1", echo), "1700000000", "n1", CorpId, AesKey, echo, ref reply));

            string message = "<xml><ToUserName><![CDATA[wwtestcorp]]></ToUserName><Content><![CDATA[你好，企业微信]]></Content></xml>";
            string encrypt = Encrypt(AesKey, CorpId, message);
            string post = $"<xml><ToUserName><![CDATA[{CorpId}]]></ToUserName><Encrypt><![CDATA[{encrypt}]]></Encrypt><AgentID><![CDATA[1000002]]></AgentID></xml>";
            // sesw reads the Encrypt element from the posted XML and returns the decrypted
            // message. When the nonce used to sign differs from the one passed, it returns an
            // empty string.
            Assert.Equal(message, helper.sesw(Sign("tok", "1700000000", "n2", encrypt), "1700000000", "n2", post));
            Assert.Equal("", helper.sesw(Sign("tok", "1700000000", "n3", encrypt), "1700000000", "n2", post));

            string otherCorp = Encrypt(AesKey, "wwothercorp", message);
            string otherPost = $"<xml><Encrypt><![CDATA[{otherCorp}]]></Encrypt></xml>";
            // Each call uses a fresh WXBizMsgCrypt and reads its integer return code. Ciphertext
            // made for another corp id gives -40005, a body that is not XML gives -40002, and a
            // five-character key gives -40004.
            Assert.Equal(-40005, new Wxhelper.WXBizMsgCrypt("tok", AesKey, CorpId).DecryptMsg(Sign("tok", "1", "n", otherCorp), "1", "n", otherPost, ref reply));
            Assert.Equal(-40002, new Wxhelper.WXBizMsgCrypt("tok", AesKey, CorpId).DecryptMsg("x", "1", "n", "not xml", ref reply));
            Assert.Equal(-40004, new Wxhelper.WXBizMsgCrypt("tok", "short", CorpId).VerifyURL(Sign("tok", "1", "n", echo), "1", "n", echo, ref reply));
        }

        [Fact]
        public void NewsMessageJson()
        {
            NewsMsgDataForPush news = new NewsMsgDataForPush { touser = "u1|u2", msgtype = MessageForPush.NewsMsg, agentid = "1000002" };
            news.news.articles.Add(new NewsMsgDataItemForPush { title = "通知", description = "d", url = "https://example.org/a", picurl = "https://example.org/p.png" });
            // ToString writes news before touser, msgtype and agentid. It keeps Chinese characters
            // unescaped and leaves the slashes in the URLs as they are.
            Assert.Equal("{\"news\":{\"articles\":[{\"title\":\"通知\",\"description\":\"d\",\"url\":\"https://example.org/a\",\"picurl\":\"https://example.org/p.png\"}]},"
                + "\"touser\":\"u1|u2\",\"msgtype\":\"news\",\"agentid\":\"1000002\"}", news.ToString());
        }

        [Fact]
        public void DataTypeOfOneMemberInSetXml()
        {
            // SetXml.xml is read from the Xml folder beside the test assembly; its content is kept
            // so the finally block can put it back.
            string path = Path.Combine(AppContext.BaseDirectory, "Xml", "SetXml.xml");
            string original = File.ReadAllText(path);
            try
            {
                File.WriteAllText(path, "<users><user><userid>u1</userid><datatype>0</datatype></user><user><userid>u2</userid><datatype>0</datatype></user></users>");
                // Two updates for u1 leave 5, the later value, in its last child, while u2 keeps
                // 0, so updataXml changes only the matching user.
                Assert.True(XmlHelper.updataXml("u1", "3"));
                Assert.True(XmlHelper.updataXml("u1", "5"));
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlNodeList users = doc.SelectNodes("//user");
                Assert.Equal("u1", users[0].FirstChild.InnerText);
                Assert.Equal("5", users[0].LastChild.InnerText);
                Assert.Equal("u2", users[1].FirstChild.InnerText);
                Assert.Equal("0", users[1].LastChild.InnerText);
            }
            finally
            {
                File.WriteAllText(path, original);
            }
        }
    }
}
