/*
 * Holds the result and success strings returned for a token request.
 */
namespace WxHelper.Model
{
    /// <summary>
    /// 微信API获取access token返回的数据格式
    /// </summary>
    public class TokenModel
    {
        public string result { get; set; }
        public string success { get; set; }
    }
}
