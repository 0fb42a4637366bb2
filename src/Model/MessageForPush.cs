using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WxHelper.Model
{
    /// <summary>
    /// 消息推送输入对象基类
    /// </summary>
    public class MessageForPush
    {
        /// <summary>
        /// 文本消息
        /// </summary>
        public const string TextMsg = "text";

        /// <summary>
        /// 图片消息
        /// </summary>
        public const string ImageMsg = "image";

        /// <summary>
        /// 语音消息
        /// </summary>
        public const string VoiceMsg = "voice";

        /// <summary>
        /// 视频消息
        /// </summary>
        public const string VideoMsg = "video";

        /// <summary>
        /// 音乐消息
        /// </summary>
        public const string MusicMsg = "music";

        /// <summary>
        /// 图文消息
        /// </summary>
        public const string NewsMsg = "news";

        /// <summary>
        /// 成员ID列表（消息接收者，多个接收者用‘|’分隔，最多支持1000个）。
        /// 特殊情况：指定为@all，则向关注该企业应用的全部成员发送
        /// </summary>
        [JsonProperty(PropertyName = "touser")]
        public string touser { get; set; }

        /// <summary>
        ///部门ID列表，多个接收者用‘|’分隔，最多支持100个
        /// </summary>
        [JsonProperty(PropertyName = "toparty")]
        public string toparty { get; set; }

        /// <summary>
        ///标签ID列表，多个接收者用‘|’分隔，最多支持100个
        /// </summary>
        [JsonProperty(PropertyName = "totag")]
        public string totag { get; set; }

        /// <summary>
        ///消息类型
        /// </summary>
        [JsonProperty(PropertyName = "msgtype")]
        public string msgtype { get; set; }

        /// <summary>
        ///企业应用的id
        /// </summary>
        [JsonProperty(PropertyName = "agentid")]
        public string agentid { get; set; }

        /// <summary>
        ///表示是否是保密消息，0表示否，1表示是，默认0
        /// </summary>
        [JsonProperty(PropertyName = "safe")]
        public string safe { get; set; }

        /// <summary>
        /// Serializes the runtime subclass, so its body property (text, image, news and so on) is
        /// included. Null members, such as an unset totag or safe, are left out. The msgtype
        /// constants are static and never serialized. Subclasses do not set msgtype themselves, so
        /// callers must set the matching constant.
        /// </summary>
        public override string ToString()
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            return JsonConvert.SerializeObject(this, settings);
        }
    }
}
