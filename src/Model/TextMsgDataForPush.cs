/*
 * Text push payload; text starts null and must be set by callers.
 */
using Newtonsoft.Json;

namespace WxHelper.Model
{
    /// <summary>
    /// 消息推送类型：文本消息类型 输入对象类
    /// </summary>
    public class TextMsgDataForPush : MessageForPush
    {
        public TextMsg text { get; set; }
    }
}
