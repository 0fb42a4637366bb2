namespace WxHelper.Model
{
    /// <summary>
    /// 文本消息返回数据格式
    /// </summary>
    public class CallBackMsgForText : CallBackMsg
    {
        /// <summary>
        /// 文本消息内容
        /// </summary>
        public string Content { get; set; }
    }
}
