namespace WxHelper.Model
{
    /// <summary>
    /// 文本消息
    /// </summary>
    public class TextMsg
    {
        /// <summary>
        /// 文本消息内容，最长不超过2048个字节，必须是utf8编码
        /// </summary>
        public string content { get; set; }
    }
}
