namespace WxHelper.Model
{
    /// <summary>
    /// 事件推送的公共字段
    /// </summary>
    public class CallBackEvent
    {
        /// <summary>
        /// 企业号CorpID
        /// </summary>
        public string ToUserName { get; set; }

        /// <summary>
        /// 成员UserID
        /// </summary>
        public string FromUserName { get; set; }

        /// <summary>
        /// 消息创建时间（整型）
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// 消息类型，此时固定为：event
        /// </summary>
        public string MsgType { get; set; }

        /// <summary>
        /// 事件类型
        /// </summary>
        public string Event { get; set; }

        /// <summary>
        /// 企业应用的id
        /// </summary>
        public string AgentID { get; set; }
    }
}
