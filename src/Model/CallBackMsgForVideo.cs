namespace WxHelper.Model
{
    /// <summary>
    /// 视频消息返回数据格式
    /// </summary>
    public class CallBackMsgForVideo : CallBackMsg
    {
        /// <summary>
        /// <![CDATA[视频媒体文件id，可以调用获取媒体文件接口拉取数据，仅三天内有效]]>
        /// </summary>
        public string MediaId { get; set; }

        /// <summary>
        /// <![CDATA[视频消息缩略图的媒体ID，可调用多媒体文件下载接口拉取数据，仅三天内有效]]>
        /// </summary>
        public string ThumbMediaId { get; set; }
    }
}
