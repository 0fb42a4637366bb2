/*
 * Payload for a news push: news wraps an articles list. Both constructors create their members, so
 * articles can be added right away.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WxHelper.Model
{
    /// <summary>
    /// 消息推送类型：卡片消息类型 输入对象类
    /// </summary>
    public class NewsMsgDataForPush : MessageForPush
    {
        public NewsMsgDataForPush()
        {
            news = new NewsData();
        }
        public NewsData news { get; set; }
    }

    public class NewsData
    {
        public NewsData()
        {
            articles = new List<NewsMsgDataItemForPush>();
        }
        public List<NewsMsgDataItemForPush> articles { get; set; }
    }
}
