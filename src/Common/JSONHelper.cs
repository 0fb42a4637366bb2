/*
 * Wraps Newtonsoft.Json's JsonConvert with default settings, turning request objects into JSON
 * bodies and JSON replies back into typed objects.
 */
using Newtonsoft.Json;

namespace WxHelper.Common
{
    /// <summary>
    /// JSON序列化与反序列化
    /// </summary>
    public class JSONHelper
    {
        /// <summary>
        /// 对象转成JSON字符串
        /// </summary>
        public static string GetJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// JSON字符串转成对象
        /// </summary>
        public static T ParseFormJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
