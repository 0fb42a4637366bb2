namespace WxHelper.Model
{
    /// <summary>
    /// 事件推送（点击菜单拉取消息的事件推送）返回数据格式
    /// </summary>
    public class CallBackEventForCLICK : CallBackEvent
    {
        /// <summary>
        /// 事件KEY值
        /// </summary>
        public string EventKey { get; set; }
    }
}
