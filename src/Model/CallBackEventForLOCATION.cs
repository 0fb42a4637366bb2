namespace WxHelper.Model
{
    /// <summary>
    /// 事件推送（上报地理位置事件）返回数据格式
    /// </summary>
    public class CallBackEventForLOCATION : CallBackEvent
    {
        /// <summary>
        /// 地理位置维度
        /// </summary>
        public string Latitude { get; set; }

        /// <summary>
        /// 地理位置经度
        /// </summary>
        public string Longitude { get; set; }

        /// <summary>
        /// 地理位置精度
        /// </summary>
        public string Precision { get; set; }
    }
}
