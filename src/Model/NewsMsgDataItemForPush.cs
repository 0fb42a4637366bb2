namespace WxHelper.Model
{
    /// <summary>
    /// 卡片消息的一篇图文
    /// </summary>
    public class NewsMsgDataItemForPush
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// 点击后跳转的链接
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 图文消息的图片链接
        /// </summary>
        public string picurl { get; set; }
    }
}
