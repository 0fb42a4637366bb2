/*
 * Sends mail through SendMail and reads it back from the .eml files in the STUB_MAIL_DIR
 * directory, decoding the Q-encoded subject and the quoted-printable or Base64 body.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using WxHelper.Common;
using Xunit;

namespace WxHelper.Tests
{
    /// <summary>
    /// Mail through smtp.qq.com, which stubs/run.sh points at the SMTP stand-in; it files each mail in STUB_MAIL_DIR.
    /// </summary>
    public class MailTests
    {
        private static string[] MailsTo(string address)
        {
            return Directory.GetFiles(Environment.GetEnvironmentVariable("STUB_MAIL_DIR"), "*.eml")
                .Select(File.ReadAllText).Where(m => m.Contains("<" + address + ">")).ToArray();
        }

        private static string QuotedPrintable(string text)
        {
            // Soft breaks "=\r\n" are dropped first; every part after an '=' starts with two hex
            // digits for one byte. For example "=C3=A9x" gives bytes C3 A9 then 'x' before UTF-8
            // decoding.
            byte[] bytes = Regex.Replace(text, "=\r\n", "").Split('=').SelectMany((part, i) => i == 0
                ? Encoding.UTF8.GetBytes(part)
                : new[] { Convert.ToByte(part.Substring(0, 2), 16) }.Concat(Encoding.UTF8.GetBytes(part.Substring(2)))).ToArray();
            return Encoding.UTF8.GetString(bytes);
        }

        [Fact]
        public void SendArrivesWithReceiverSubjectAndBody()
        {
            // A GUID in the address keeps each run's mail apart, so exactly one file must match.
            string to = $"new.staff.{Guid.NewGuid():N}@mail.example";
            Assert.True(new SendMail().Send(new MailAddress("hr@mail.example"), to, "入职通知", "<p>欢迎加入</p>"));
            string mail = Assert.Single(MailsTo(to));
            Assert.Contains("X-Envelope-To: <" + to + ">", mail);
            Assert.Equal("入职通知", QuotedPrintable(Regex.Match(mail, @"Subject: =\?utf-8\?Q\?(.*)\?=").Groups[1].Value));
            Assert.Contains("<p>欢迎加入</p>", QuotedPrintable(mail.Split("\r\n\r\n", 2)[1]));
        }

        [Fact]
        public void SendWithoutArgumentsReachesReceiverAndCc()
        {
            // The no-argument Send uses a fixed receiver and cc; counting before and after shows
            // exactly one new mail, whose body is Base64.
            int before = MailsTo("cc@mail.example").Length;
            new SendMail().Send();
            string mail = MailsTo("cc@mail.example").Last();
            Assert.Equal(before + 1, MailsTo("cc@mail.example").Length);
            Assert.Contains("X-Envelope-To: <recipient@mail.example>, <cc@mail.example>", mail);
            Assert.Contains("你好Mr示例！", Encoding.UTF8.GetString(Convert.FromBase64String(mail.Split("\r\n\r\n")[1].Trim())));
        }
    }
}
