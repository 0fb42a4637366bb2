/*
 * Provides a small HTTP client. HttpItem carries the URL, method, body encoding and body, and
 * HttpHelper.GetHtml sends it with HttpWebRequest, then wraps the decoded response text in
 * HttpResult. Callers either build an HttpItem themselves or use the static Post and Get
 * shortcuts, which build one and return only the text. POST bodies are encoded with the item's
 * encoding and labelled as JSON. Responses are decoded with the helper's encoding, or UTF-8 when
 * none is given. Error statuses that still carry a response are read like successes, so callers
 * receive the server's error text instead of an exception.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System;
using System.Net.Security;
using System.Net.Mail;
using System.IO.Compression;
using System.IO;
using System.Text;

namespace WxHelper.Common
{      
    #region 内容类型
    /// <summary>
    /// 回调收件类型
    /// </summary>
    public enum PostDataType
    {
        /// <summary>
        /// 字符串类型，这时编码Byte为空
        /// </summary>
        String,
        /// <summary>
        /// Byte类型，需要设置Byte的值，Postdata自动为空
        /// </summary>
        Byte,
        /// <summary>
        /// 传入文件地址，Postdata和Byte自动为空
        /// </summary>
        FilePath
    }
    #endregion

    #region HTTP返回类型
    /// <summary>
    /// HTTP返回参数类型
    /// </summary>
    public enum ResultType
    { 
        /// <summary>
        /// 表示只返回字符串 
        /// </summary>
        String,
        /// <summary>
        /// 表示返回字符串和Byte数组
        /// </summary>
        Byte
    }
    #endregion

    #region Http Cookies返回类型
    /// <summary>
    /// Http Cookies返回类型
    /// </summary>
    public enum ResultCookieType
    {
        /// <summary>
        /// 只返回字符串类型的Cookie
        /// </summary> 
        String,
        /// <summary>
        /// CookieCollection格式的Cookie集合同时也返回String类型的cookie
        /// </summary>
        CookieCollection
    }
    #endregion

    #region Http请求
    /// <summary>
    /// Http请求参数
    /// </summary>
    public class HttpItem
    {
        /// <summary>
        /// 请求的URL
        /// </summary>
        public string URL { get; set; }
        /// <summary>
        /// 请求方式，默认为GET
        /// </summary>
        public string Method { get; set; } = "GET";
        /// <summary>
        /// Post数据的编码，默认为UTF-8
        /// </summary>
        public Encoding PostEncoding { get; set; }
        /// <summary>
        /// Post的数据，为空时不发送内容
        /// </summary>
        public string Postdata { get; set; }
    }

    /// <summary>
    /// Http返回结果
    /// </summary>
    public class HttpResult
    {
        /// <summary>
        /// 返回的内容
        /// </summary>
        public string Html { get; set; }
    }

    /// <summary>
    /// Http请求帮助类，HTTPS时接受服务器的证书
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// This is the response decoding. The parameterless constructor leaves it null, and the
        /// reader then falls back to UTF-8.
        /// </summary>
        private readonly Encoding encoding;

        public HttpHelper()
        {
        }

        /// <param name="encoding">返回内容的编码，为null时用UTF-8</param>
        public HttpHelper(Encoding encoding)
        {
            this.encoding = encoding;
        }

        /// <summary>
        /// 发送请求，返回服务器的内容（出错的状态码也返回其内容）
        /// </summary>
        public HttpResult GetHtml(HttpItem item)
        {
            // The public instance overload always uses keep-alive; only the static Get shortcut
            // can turn it off.
            return GetHtml(item, true);
        }

        private HttpResult GetHtml(HttpItem item, bool keepAlive)
        {
            // Surrounding whitespace in the URL is trimmed; a null URL throws here before any
            // request is made.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.URL.Trim());
            // Upper-casing makes "Get" or "post" valid and lets the comparison with "POST" below
            // match them.
            request.Method = item.Method.ToUpper();
            request.KeepAlive = keepAlive;
            // Gzip or deflate responses are decompressed before the StreamReader sees them, so the
            // decoded text is what gets read.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.ServerCertificateValidationCallback = CheckValidationResult;
            // Only POST writes a body; Postdata on a GET or any other method is ignored.
            if (request.Method == "POST")
            {
                Encoding postEncoding = item.PostEncoding ?? Encoding.UTF8;
                // A null Postdata becomes zero bytes. For example, "{\"a\":1}" in UTF-8 gives 7
                // bytes, ContentLength 7 and content type "application/json; charset=utf-8".
                byte[] buffer = postEncoding.GetBytes(item.Postdata ?? string.Empty);
                request.ContentType = "application/json; charset=" + postEncoding.WebName;
                // ContentLength must be set before GetRequestStream is opened.
                request.ContentLength = buffer.Length;
                // The stream is disposed before GetResponse, which completes the body.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                // A WebException that carries a response, such as a 400 or 500 status, is caught
                // and its body is read below. Failures with no response, such as DNS errors or
                // timeouts, still throw.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            // Both the response and the reader are disposed once ReadToEnd has returned the whole
            // body.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding ?? Encoding.UTF8))
            {
                return new HttpResult() { Html = reader.ReadToEnd() };
            }
        }

        /// <summary>
        /// Post数据（UTF-8），返回服务器的内容
        /// </summary>
        public static string Post(string url, string data)
        {
            // This shortcut always sends UTF-8 and uses keep-alive.
            return new HttpHelper().GetHtml(new HttpItem() { URL = url, Method = "POST", PostEncoding = Encoding.UTF8, Postdata = data }).Html;
        }

        /// <summary>
        /// Get请求，返回服务器的内容
        /// </summary>
        /// <param name="keepAlive">是否保持连接</param>
        public static string Get(string url, bool keepAlive)
        {
            // This is the only entry point that lets the caller pass keepAlive=false.
            return new HttpHelper().GetHtml(new HttpItem() { URL = url, Method = "GET" }, keepAlive).Html;
        }

        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return true;
        }
    }
    #endregion

}
