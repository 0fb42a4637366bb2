/*
 * Video push payload; the constructor creates video so media_id, title and description can be set
 * directly.
 */
using Newtonsoft.Json;

namespace WxHelper.Model
{
    /// <summary>
    /// 消息推送类型：视频消息类型 输入对象类
    /// </summary>
    public class VideoMsgDataForPush:MessageForPush
    {
        public VideoMsgDataForPush()
        {
            video = new video();
        }
        
        public video video { get; set; }
    }
}
