/*
 * Reads a named appSettings entry from the app's config file; a missing name gives null rather
 * than throwing.
 */
using System.Configuration;

namespace MyHRBLL.Pub
{
    /// <summary>
    /// 程序的设置参数
    /// </summary>
    public class WebParams
    {
        /// <summary>
        /// 按名称读取配置文件appSettings中的值
        /// </summary>
        public static string GetParamValueByName(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }
}
