using System.Text;

namespace WxHelper.Common
{
    /// <summary>
    /// api操作菜单
    /// </summary>
    public class MenuHelper
    {
        /// <summary>
        /// 调用接口凭证
        /// </summary>
        public string AccessToken { get; set; }

        public int agentid { get; set; }
        /// <summary>
        /// The token is fetched only when accessToken is null, so an empty string is kept and sent
        /// as is. The app id reaches Common.GetToken as its decimal text, for example 1000002
        /// becomes "1000002".
        /// </summary>
        public static MenuHelper Create(int agentid, string accessToken = null)
        {
            return new MenuHelper
            {
                AccessToken = accessToken ?? Common.GetToken(agentid.ToString()),
                agentid = agentid
            };
        }
        /// <summary>
        /// 自定义菜单创建接口
        /// 应用支持 3 个一级菜单，每个一级菜单下支持 5 个二级菜单，一级菜单最多 4 个汉字，二级菜单最多 7 个汉字，多出来的部分将会以“...”代替。
        /// 以企业应用的maxversion为30算,请求如下:
        /// ￼POST https://qyapi.weixin.qq.com/cgi-bin/menu/create?access_token=ACCESS_TOKEN
        /// {
        ///        "button": [
        ///            {
        ///                "name": "扫码",
        ///                "sub_button": [
        ///                    {
        ///                        "type": "scancode_waitmsg",
        ///                        "name": "扫码带提示",
        ///                        "key": "rselfmenu_0_0",
        ///                        "sub_button": [
        ///                        ]
        ///                    },
        ///                    {
        ///                        "type": "scancode_push",
        ///                        "name": "扫码推事件",
        ///                        "key": "rselfmenu_0_1",
        ///                        "sub_button": [
        ///                        ]
        ///                    }
        ///                ]
        ///            }
        ///          ]   
        /// }
        /// 参数说明:
        /// 参数	    必须	     说明
        /// access_token是	    调用接口凭证
        /// agentid	是	           企业应用的id，整型。可在应用的设置页面查看
        /// button	是	          菜单数据结构
        /// sub_button	否	         
        /// name		是	          菜单标题，最大长度为16字节，为子菜单是最大长度为40字节
        /// type   否	         
        /// key	是         菜单KEY值，最大长度为128字节只在其down_menu.type不是view时为必填项。其它情况不填只在其down_menu.type是view时必填。val	是         菜单KEY值或网页URL地址，最大长度为128字节。当type为scancode_waitmsg，scancode_push，pic_sysphoto，pic_photo_or_album，pic_weixin，location_select时。为菜单key值，应用可根据type值，接收用户交互的推送事件或系统消息。当type为view时，为应用的网页URL地址
        /// media_id	必须	        当type为media_id时，为菜单click推送事件或view网页跳转时的聊天素材id
        /// 
        /// </summary>
        /// <param name="data">菜单数据结构</param>
        /// <returns>返回创建结果</returns>
        public string CreateMenu(string data)
        {
            // AccessToken and agentid are read at call time, so setting either property after
            // Create changes every later request.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/menu/create?access_token={AccessToken}&agentid={agentid}";
            HttpHelper http = new HttpHelper(null);
            // data is posted unchanged as UTF-8, so the caller must supply the whole menu JSON.
            // Nothing here checks the menu limits listed above.
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "POST",
                Postdata = data
            };
            HttpResult result = http.GetHtml(item);
            // The caller gets what MsgHelper.GetMsgResult makes of the raw response body, not the
            // HTTP result itself.
            return MsgHelper.GetMsgResult(result.Html);
        }
        /// <summary>
        /// 自定义菜单删除接口
        /// </summary>
        /// <returns></returns>
        public string DeleteMenu()
        {
            // Deletion sends no body, so the token and agentid in the query string make up the
            // whole request, and PostEncoding has nothing to apply to.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/menu/delete?access_token={AccessToken}&agentid={agentid}";
            HttpHelper http = new HttpHelper(null);
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "GET"
            };
            HttpResult result = http.GetHtml(item);
            return MsgHelper.GetMsgResult(result.Html);
        }
        /// <summary>
        /// 获取菜单操作
        /// 请求方式：GET（HTTPS）
        /// 请求地址：https://qyapi.weixin.qq.com/cgi-bin/menu/get?access_token=ACCESS_TOKEN&agentid=AGENTID
        /// 响应示例:
        /// {
        ///     "corp_id": "CORP_ID",
        ///     "menu": {
        ///         "button":[{
        ///                 "name": "扫码",
        ///                 "sub_button":[{
        ///                         "type": "scancode_waitmsg",
        ///                         "name": "扫码带提示",
        ///                         "key": "rselfmenu_0_0",
        ///                         "sub_button": [ ]
        ///                     },{
        ///                         "type": "scancode_push",
        ///                         "name": "扫码推事件",
        ///                         "key": "rselfmenu_0_1",
        ///                         "sub_button": [ ]
        ///                     }
        ///                 ]}
        ///     ]}
        /// }
        /// </summary>
        public string QueryMenu()
        {
            // This request has the same shape as DeleteMenu. MsgHelper.GetMsgResult hands a success
            // reply, which carries the menu, to the caller as JSON.
            string url = $"https://qyapi.weixin.qq.com/cgi-bin/menu/get?access_token={AccessToken}&agentid={agentid}";
            HttpHelper http = new HttpHelper(null);
            HttpItem item = new HttpItem()
            {
                URL = url,
                PostEncoding = Encoding.UTF8,
                Method = "GET"
            };
            HttpResult result = http.GetHtml(item);
            return MsgHelper.GetMsgResult(result.Html);
        }
    }
}
