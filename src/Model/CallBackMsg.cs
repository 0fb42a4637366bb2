namespace WxHelper.Model
{
    /// <summary>
    /// 普通消息的公共字段
    /// </summary>
    public class CallBackMsg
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
        /// 消息类型
        /// </summary>
        public string MsgType { get; set; }

        /// <summary>
        /// 消息id，64位整型
        /// </summary>
        public string MsgId { get; set; }

        /// <summary>
        /// 企业应用的id
        /// </summary>
        public string AgentID { get; set; }
    }
}
