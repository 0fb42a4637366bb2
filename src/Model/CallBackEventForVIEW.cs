namespace WxHelper.Model
{
    /// <summary>
    /// 事件推送（点击菜单跳转链接的事件推送）返回数据格式
    /// </summary>
    public class CallBackEventForVIEW : CallBackEvent
    {
        /// <summary>
        /// 事件KEY值
        /// </summary>
        public string EventKey { get; set; }

    }
}
