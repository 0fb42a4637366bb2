namespace WxHelper.Model
{
    /// <summary>
    /// 图文消息（mpnews）的一篇文章
    /// </summary>
    public class MpNewsMsgDataItemForPush
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 缩略图的媒体文件id
        /// </summary>
        public string thumb_media_id { get; set; }

        /// <summary>
        /// 作者
        /// </summary>
        public string author { get; set; }

        /// <summary>
        /// 点击“阅读原文”之后的页面链接
        /// </summary>
        public string content_source_url { get; set; }

        /// <summary>
        /// 图文消息的内容，支持html标签
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 图文消息的描述
        /// </summary>
        public string digest { get; set; }

        /// <summary>
        /// 是否显示封面，1为显示，0为不显示
        /// </summary>
        public string show_cover_pic { get; set; }
    }
}
