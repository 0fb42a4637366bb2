/*
 * Reads the ConnectionString entry from config, and forwards scalar queries with their parameters
 * to SQLHelper.ExecuteScalar.
 */
using System.Configuration;

namespace MyHRDAL
{
    /// <summary>
    /// 数据访问
    /// </summary>
    public class THRDAL
    {
        /// <summary>
        /// 配置文件中名为ConnectionString的连接字符串
        /// </summary>
        public static string GetConnectString2()
        {
            // Indexing a missing name gives null, so reading .ConnectionString then throws
            // NullReferenceException.
            return ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
        }

        /// <summary>
        /// 执行SQL（可带参数），返回第一行第一列
        /// </summary>
        public object ExecuteScalar(string sql, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            return WxHelper.Common.SQLHelper.ExecuteScalar(sql, parameters);
        }
    }
}
