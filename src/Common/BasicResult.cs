/*
 * Common result shape whose errcode and errmsg are mapped to JSON by Json.NET attributes, with
 * factory methods that build success and failure results in code.
 */
using Newtonsoft.Json;
using System;

namespace WxHelper.Common
{
    /// <summary>
    /// 默认返回的结果
    /// </summary>
    public class BasicResult
    {
        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty(PropertyName = "errcode")]
        public int ErrCode { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        [JsonProperty(PropertyName = "errmsg")]
        public string ErrMsg { get; set; }
        /// <summary>
        /// 是否成功，errcode==0 是成功
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                // Only zero counts as success; the -1 set by GetFailed and any other code are
                // failures.
                return this.ErrCode == 0;
            }
        }

        /// <summary>
        /// 获取一个指定消息的结果对象
        /// </summary>
        /// <returns></returns>
        public static BasicResult GetSuccess(string msg=null)
        {
            return new BasicResult()
            {
                ErrCode = 0,
                ErrMsg = msg??"完成"
            };
        }
        /// <summary>
        /// 获取一个失败的信息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static BasicResult GetFailed(string msg, Exception ex = null)
        {
            // The text is msg, a newline, then the exception text if any: GetFailed("x") yields
            // "x\n" with a trailing newline, and GetFailed("x", ex) yields "x\n发生异常：" followed by
            // ex.Message.
            return new BasicResult()
            {
                ErrCode = -1,
                ErrMsg = string.Format("{0}\n{1}", msg, ex != null ? "发生异常：" + ex.Message : string.Empty)
            };
        }

    }
}
