/*
 * Voice push payload; the constructor creates voice so its media_id can be set directly.
 */
using Newtonsoft.Json;

namespace WxHelper.Model
{
    /// <summary>
    /// 消息推送类型：语言消息类型 输入对象类
    /// </summary>
    public class VoiceMsgDataForPush:MessageForPush
    {
        public VoiceMsgDataForPush()
        {
            voice = new MaiaID();
        }
        public MaiaID voice { get; set; }
    }
}
