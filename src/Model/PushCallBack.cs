/*
 * Holds the result and error strings returned by a push call.
 */
namespace WxHelper.Model
{
    /// <summary>
    /// 微信API推送（图片、视频、文本、语音、图文） 返回值
    /// </summary>
    public class PushCallBack
    {
        public string result { get; set; }
        public string error { get; set; }
    }
}
