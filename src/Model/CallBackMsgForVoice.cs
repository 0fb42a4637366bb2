namespace WxHelper.Model
{
    /// <summary>
    /// 语音消息返回数据格式
    /// </summary>
    public class CallBackMsgForVoice : CallBackMsg
    {
        /// <summary>
        /// <![CDATA[语音媒体文件id，可以调用获取媒体文件接口拉取数据，仅三天内有效]]>
        /// </summary>
        public string MediaId { get; set; }
        /// <summary>
        /// 语音格式，如amr，speex等
        /// </summary>
        public string Format { get; set; }
    }
}
