/*
 * Defines the image push payload and two shared media holders. MaiaID serializes its id as
 * media_id, and video adds an optional title and description to it.
 */
using Newtonsoft.Json;

namespace WxHelper.Model
{
    /// <summary>
    /// 消息推送类型：图片消息类型 输入对象类
    /// </summary>
    public class ImageMsgDataForPush:MessageForPush
    {
        /// <summary>
        /// The constructor fills image, so callers can set image.media_id without a null check.
        /// </summary>
        public ImageMsgDataForPush()
        {
            image = new MaiaID();
        }
        public MaiaID image { get; set; }
    }
     public class video:MaiaID
    {
        /// <summary>
        /// 视频消息的标题，不超过128个字节，超过会自动截断（非必须）
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 视频消息的描述，不超过512个字节，超过会自动截断（非必须）
        /// </summary>
        public string description { get; set; }
    }

    public class MaiaID
    {
        /// <summary>
        /// 图片或者视频文件ID，可以调用微信多媒体文件接口上传文件获取
        /// </summary>
        [JsonProperty(PropertyName = "media_id")]
        public string media_id { get; set; }
    }
}
