using System.Net;
using System.Security.Cryptography.X509Certificates;
using System;
using System.Net.Security;
using System.Net.Mail;
using System.IO.Compression;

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

}
