/*
 * Payload for a file push; the constructor creates file so its media_id can be set at once.
 */
using Newtonsoft.Json;

namespace WxHelper.Model
{
    /// <summary>
    /// 消息推送类型：文件消息类型 输入对象类
    /// </summary>
    public class FileMsgDataForPush:MessageForPush
    {
        public FileMsgDataForPush()
        {
            file = new MaiaID();
        }
        /// <summary>
        /// 文件媒体文件id，可以调用上传临时素材接口获取
        /// </summary>
        public MaiaID file { get; set; }
    }
}
