namespace WxHelper.Model
{
    /// <summary>
    /// 自定义菜单
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// 一级菜单数组，个数应为1~3个
        /// </summary>
        public btn[] button { get; set; }
    }
}
