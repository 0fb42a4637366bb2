namespace WxHelper.Model
{
    /// <summary>
    /// 图片消息返回数据格式
    /// </summary>
    public class CallBackMsgForImage : CallBackMsg
    {
        /// <summary>
        /// <![CDATA[图片媒体文件id，可以调用获取媒体文件接口拉取数据，仅三天内有效]]>
        /// </summary>
        public string MediaId { get; set; }

        /// <summary>
        /// 图片链接
        /// </summary>
        public string PicUrl { get; set; }
    }
}
