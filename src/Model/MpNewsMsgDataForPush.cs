/*
 * Payload for an mpnews push: mpnews wraps an articles list. Both constructors create their
 * members, so articles can be added at once.
 */
using System.Collections.Generic;

namespace WxHelper.Model
{
    /// <summary>
    /// 推送微信公众号图文消息实体
    /// </summary>
    public class MpNewsMsgDataForPush : MessageForPush
    {
        public MpNewsMsgDataForPush()
        {
            mpnews = new MpNewsData();
        }
        public MpNewsData mpnews { get; set; }
    }

    public class MpNewsData
    {
        public MpNewsData()
        {
            articles = new List<MpNewsMsgDataItemForPush>();
        }
        public List<MpNewsMsgDataItemForPush> articles { get; set; }
    }
}
