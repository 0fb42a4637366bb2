namespace WxHelper.Model
{
    /// <summary>
    /// 菜单按钮
    /// </summary>
    public class btn
    {
        /// <summary>
        /// 菜单的响应动作类型
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 菜单标题
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 菜单KEY值，用于消息接口推送
        /// </summary>
        public string key { get; set; }

        /// <summary>
        /// 网页链接，type为view时必填
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 二级菜单数组，个数应为1~5个
        /// </summary>
        public btn[] sub_button { get; set; }
    }
}
