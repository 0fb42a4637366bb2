/*
 * Provides the configuration lookups behind token retrieval and a set of static SQL Server
 * helpers. Common reads the corp id and per-application secret, EncodingAESKey and Token from the
 * WeiXin_Agent and weixin_basic tables. It turns a corp id plus secret into an access token
 * through Senparc's AccessTokenContainer, and AsynHelper.Create depends on its GetToken. DBHelp
 * runs statements against the connection string named ConnectionString or against one passed by
 * the caller, each call opening and closing its own connection. Its non-query, query and scalar
 * helpers catch failures during execution, log them through PubFunction.ErrorLogPrint and return
 * 0, a possibly empty DataSet or null. ExecuteTran runs a list of statements in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Senparc.Weixin.Work.Containers;
using Senparc.Weixin;
using WxHelper.Common;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;
using Senparc.Weixin.Exceptions;
using MyHRBLL;

namespace WxHelper.Common
{
    public class Common
    {
        #region 
        /// <summary>
        /// 获取企业ID
        /// </summary>
        /// <returns></returns>
        public static string GetCorpId()
        {
            string id = MyHRBLL.M.WeiXinGlobal.WeiXinBasic.CorpID;
            return id;
        }

        /// <summary>
        /// The argument is matched against both the ID and the AgentID column, so either the table
        /// key or the agent id finds the row. If the two columns match different rows, whichever
        /// row comes first is used. When nothing matches, Rows[0] throws.
        /// </summary>
        public static string GetAgentSecret(string ID)
        {
            // A null ID is sent as DBNull. Under SQL Server's default ANSI_NULLS setting an
            // equality with NULL matches no row, so a null ID ends in the Rows[0] failure.
            string Secret = SQLHelper.ExecuteDataTable("select Secret from [WeiXin_Agent] where ID=@ID or AgentID=@ID", new SqlParameter("@ID", (object)ID ?? DBNull.Value)).Rows[0]["Secret"].ToString();

            return Secret;
        }


        /// <summary>
        /// Returns the agentSecret of the weixin_basic row whose agentSecret equals the argument,
        /// so a hit yields text equal to the input. A null argument is sent as DBNull.
        /// </summary>
        public static string GetAppSecret(string agentSecret)
        {
            MyHRDAL.THRDAL ts = new MyHRDAL.THRDAL();
            string sql = "select agentSecret from weixin_basic where agentSecret=@agentSecret";
            string Secret = ts.ExecuteScalar(sql, new SqlParameter("@agentSecret", (object)agentSecret ?? DBNull.Value)).ToString();
            return Secret;
        }
        /// <summary>
        /// 获取应用的EncodingAESKey
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static string GetEncodingAESKey(int ID)
        {
            // ID is an int, so the concatenated SQL holds only its digits and sign. The
            // EncodingAESKey of the first returned row is used, and no matching row makes Rows[0]
            // throw.
            string EncodingAESKey = SQLHelper.ExecuteDataTable($"select * from [WeiXin_Agent] where ID=" + ID).Rows[0]["EncodingAESKey"].ToString();
            return EncodingAESKey;
        }
        /// <summary>
        /// 获取应用的Token
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static string GetAppToken(int ID)
        {
            // Same lookup as GetEncodingAESKey, reading the Token column instead.
            string Token = SQLHelper.ExecuteDataTable($"select * from [WeiXin_Agent] where ID=" + ID).Rows[0]["Token"].ToString();
            return Token;
        }
        /// <summary>
        /// 强制从微信服务器获取AccessToken
        /// </summary>
        /// <param name="agentId">应用ID 不填表示通讯录</param>
        /// <returns></returns>
        public static string GetAccessTokenNoCache(string agentId = null)
        {
            string corpId = GetCorpId();
            string appSecret = string.Empty;
            // Only null selects the weixin_basic secret. An empty string counts as an agent id and
            // goes to GetAgentSecret.
            if (agentId==null)
            {
                // No filter is applied, so the secret comes from whichever weixin_basic row the
                // query yields.
                appSecret = new MyHRDAL.THRDAL().ExecuteScalar("select agentSecret from weixin_basic").ToString();
            }
            else
            {
                appSecret = GetAgentSecret(agentId);
            }
            var result = AccessTokenContainer.GetTokenResult(corpId, appSecret,false);
            //如果直接拿access_token经常报错
            if (result.errmsg.IndexOf("ok") != -1)
            {
                // The token is returned only when errmsg contains the text "ok". A reply with
                // errmsg "ok" gives its access_token, and any other reply gives the empty string
                // below, so callers must test for empty rather than catch an error.
                return result.access_token;
            }
            else {
                // An empty token still builds request URLs in AsynHelper, so this failure only
                // surfaces in the service's reply.
                return "";
            }
        }
        /// <summary>
        /// 获取token
        /// </summary>
        /// <param name="agentId">应用ID 不填表示通讯录</param>
        /// <returns></returns>
        public static string GetToken(string agentId = null)
        {
            // Delegates directly, so it shares the empty-string result on failure.
            return GetAccessTokenNoCache(agentId);

        }


        /// <summary>
        /// MD5测试
        /// </summary>
        /// <param name="sDataIn"></param>
        /// <returns></returns>
        public static string GetMD5(string sDataIn)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytValue, bytHash;
            // A null input makes GetBytes throw ArgumentNullException.
            bytValue = System.Text.Encoding.UTF8.GetBytes(sDataIn);
            bytHash = md5.ComputeHash(bytValue);
            md5.Clear();
            string sTemp = "";
            for (int i = 0; i < bytHash.Length; i++)
            {
                // ToString("X") gives one or two uppercase hex digits and PadLeft adds the missing
                // zero, so byte 10 becomes "A" and then "0A". After all 16 bytes and ToLower, the
                // result is 32 lowercase characters.
                sTemp += bytHash[i].ToString("X").PadLeft(2, '0');
            }
            return sTemp.ToLower();
        }

        /// <summary>
        /// 这里是一些跳转函数
        /// </summary>
        public static void GotoPage()
        {

        }
        #endregion

        #region
        /// <summary>
        /// Mirrors a token reply; expires_in is held as a string, not a number.
        /// </summary>
        public class Information
        {
            public int errcode { get; set; }
            public string access_token { get; set; }
            public string errmsg { get; set; }
            public string expires_in { get; set; }
        }
        #endregion
    }

    /// <summary>
    /// 配套公共类
    /// </summary>
    public class DBHelp
    {
        #region #连接数据库#执行查询语句/方法
        /// <summary>
        /// Private constructor, so DBHelp is used only through its static members.
        /// </summary>
        private DBHelp()
        {

        }
        /// <summary>
        /// Read once when the class is first touched. If the ConnectionString entry is missing,
        /// ToString on null throws, and every later use of DBHelp fails with
        /// TypeInitializationException.
        /// </summary>
        private static string connString=System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString"].ToString();
        #region 增删改操作#执行SQL#持久化到数据库#无参#返回值是>0表示成功
        /// <summary>
        /// Returns the affected row count. On failure the catch logs the full exception text and i
        /// stays 0, so a statement that touches no rows and a failed one both return 0.
        /// </summary>
        public static int ExecuteNonQuery(string sqlStr)
        {
            int i = 0;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand SqlCmd = new SqlCommand(sqlStr, conn);
                try
                {
                    // The connection was just created, so this check opens it; the finally block
                    // closes it before the using block disposes it.
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    i = SqlCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint(sqlStr, ex.ToString());
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                return i;
            }

        }
        /// <summary>
        /// 增删改操作#执行SQL#持久化到数据库#无参#返回值是>0表示成功#带连接字符串
        /// </summary>
        /// <param name="sqlStr">sql语句</param>
        /// <param name="conString">数据库连接字符串</param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sqlStr, string conString)
        {
            // Same as the first overload but against the given connection string. A malformed
            // string makes the SqlConnection constructor throw before the try, so that error
            // reaches the caller.
            using (SqlConnection conn = new SqlConnection(conString))
            {
                int i = 0;
                SqlCommand SqlCmd = new SqlCommand(sqlStr, conn);
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    i = SqlCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint(sqlStr, ex.ToString());
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                return i;
            }

        }
        /// <summary>
        /// 增删改操作#执行SQL或存储过程#持久化到数据库#带参#返回值是>0表示成功
        /// </summary>
        public static int ExecuteNonQuery(string sqlStr, bool isProc, params SqlParameter[] parameter)
        {
            // With isProc true, sqlStr is taken as a stored procedure name instead of SQL text. A
            // null or empty parameter array simply adds nothing.
            int i = 0;
            using (SqlConnection sqlConnection = new SqlConnection(connString))
            {
                SqlCommand SqlCmd = new SqlCommand(sqlStr, sqlConnection);
                if (isProc)
                {
                    SqlCmd.CommandType = CommandType.StoredProcedure;
                }

                if (parameter != null && parameter.Length > 0)
                {
                    foreach (SqlParameter parameterTemp in parameter)
                    {
                        // Adding happens outside the try. A SqlParameter still held by another
                        // command's collection makes Add throw ArgumentException to the caller, so
                        // pass new parameter objects on each call.
                        SqlCmd.Parameters.Add(parameterTemp);
                    }
                }
                try
                {
                    if (sqlConnection.State != ConnectionState.Open)
                        sqlConnection.Open();
                    i = SqlCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint(sqlStr, ex.ToString());
                }
                finally
                {
                    if (sqlConnection.State != ConnectionState.Closed)
                    {
                        sqlConnection.Close();
                    }
                }
                return i;
            }
        }
        /// <summary>
        /// 增删改操作#执行SQL或存储过程#持久化到数据库#带参#返回值是>0表示成功#带连接字符串
        /// </summary>
        /// <param name="sqlStr">sql语句</param>
        /// <param name="conString">数据库连接字符串</param>
        /// <param name="isProc">是否为存储过程</param>
        /// <param name="parameter">具体参数</param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sqlStr, string conString, bool isProc, params SqlParameter[] parameter)
        {
            // Combines the given connection string with the stored-procedure and parameter
            // handling of the previous overload, with the same rule on reusing parameter objects.
            using (SqlConnection conn = new SqlConnection(conString))
            {
                int i = 0;
                SqlCommand SqlCmd = new SqlCommand(sqlStr, conn);
                if (isProc)
                {
                    SqlCmd.CommandType = CommandType.StoredProcedure;
                }

                if (parameter != null && parameter.Length > 0)
                {
                    foreach (SqlParameter parameterTemp in parameter)
                    {
                        SqlCmd.Parameters.Add(parameterTemp);
                    }
                }
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    i = SqlCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint(sqlStr, ex.ToString());
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                return i;
            }
        }
        #endregion
        #region 查询语句#执行SQL#返回DataSet#无参
        /// <summary>
        /// The result table is named "dataset". On failure only the exception message is logged,
        /// unlike the full text in ExecuteNonQuery, and the DataSet may come back with no table, so
        /// check Tables.Count before indexing.
        /// </summary>
        public static DataSet Query(string sqlString)
        {

            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlDataAdapter sda = new SqlDataAdapter(sqlString, conn);
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    sda.Fill(ds, "dataset");
                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint(sqlString, ex.Message);
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                return ds;
            }

        }
        /// <param name="sqlString">sql语句</param>
        /// <param name="conStr">数据库连接字符串</param>
        /// <returns></returns>
        public static DataSet Query(string sqlString, string conStr)
        {
            // Same as the previous Query but against the given connection string.
            using (SqlConnection conn = new SqlConnection(conStr))
            {
                DataSet ds = new DataSet();
                SqlDataAdapter sda = new SqlDataAdapter(sqlString, conn);
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    sda.Fill(ds, "dataset");
                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint(sqlString, ex.Message);
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                return ds;
            }
        }
        /// <summary>
        /// 查询语句#执行SQL或存储过程#返回DataSet#带参
        /// </summary>
        public static DataSet Query(string sqlString, bool isProc, SqlParameter[] parameter)
        {
            // Parameterised form of Query; parameters are attached before the adapter wraps the
            // command.
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand sqlcommand = new SqlCommand(sqlString, conn);
                if (isProc)
                {
                    sqlcommand.CommandType = CommandType.StoredProcedure;
                }
                if (parameter != null && parameter.Length > 0)
                {
                    foreach (SqlParameter parameterTemp in parameter)
                    {
                        sqlcommand.Parameters.Add(parameterTemp);
                    }

                }
                SqlDataAdapter sda = new SqlDataAdapter(sqlcommand);
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    sda.Fill(ds, "dataset");
                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint(sqlString, ex.Message);
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                return ds;
            }
        }
        /// <param name="sqlString">sql语句</param>
        /// <param name="conStr">数据库连接字符串</param>
        /// <param name="isProc">是否为存储过程</param>
        /// <param name="parameter">参数</param>
        /// <returns></returns>
        public static DataSet Query(string sqlString, string conStr, bool isProc, SqlParameter[] parameter)
        {
            // Connection-string form of the parameterised Query; the adapter gets the command
            // through SelectCommand, with the same result.
            using (SqlConnection conn = new SqlConnection(conStr))
            {
                DataSet ds = new DataSet();
                SqlCommand sqlcommand = new SqlCommand(sqlString, conn);
                if (isProc)
                {
                    sqlcommand.CommandType = CommandType.StoredProcedure;
                }
                if (parameter != null && parameter.Length > 0)
                {
                    foreach (SqlParameter parameterTemp in parameter)
                    {
                        sqlcommand.Parameters.Add(parameterTemp);
                    }

                }
                SqlDataAdapter sda = new SqlDataAdapter();
                sda.SelectCommand = sqlcommand;
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    sda.Fill(ds, "dataset");
                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint(sqlString, ex.Message);
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                return ds;
            }
        }
        #endregion
        #region 查询语句#执行SQL#返回object#无参
        /// <summary>
        /// ExecuteScalar gives the first column of the first row. No row (null) and a SQL NULL
        /// (DBNull.Value) both become null, and a logged error also returns null, so a null result
        /// cannot tell these three cases apart.
        /// </summary>
        public static object GetSingle(string sqlString)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(sqlString, conn))
                {
                    object obj = null;
                    try
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        obj = cmd.ExecuteScalar();
                        if ((object.Equals(obj, null)) || (object.Equals(obj, DBNull.Value)))
                        {
                            obj = null;
                        }
                    }
                    catch (Exception ex)
                    {

                        PubFunction.ErrorLogPrint(sqlString, ex.Message);
                    }
                    finally
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                    return obj;
                }
            }
        }
        /// <summary>
        /// Same as the first GetSingle but against the given connection string.
        /// </summary>
        public static object GetSingle(string sqlString, string conStr)
        {
            using (SqlConnection conn = new SqlConnection(conStr))
            {
                using (SqlCommand cmd = new SqlCommand(sqlString, conn))
                {
                    object obj = null;
                    try
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        obj = cmd.ExecuteScalar();
                        if ((object.Equals(obj, null)) || (object.Equals(obj, DBNull.Value)))
                        {
                            obj = null;
                        }
                    }
                    catch (Exception ex)
                    {

                        PubFunction.ErrorLogPrint(sqlString, ex.Message);
                    }
                    finally
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                    return obj;
                }
            }
        }
        /// <summary>
        /// Parameterised GetSingle; parameters are added outside the try, so the rule on reusing
        /// parameter objects applies here too.
        /// </summary>
        public static object GetSingle(string sqlString, bool isProc, SqlParameter[] patameter)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(sqlString, conn))
                {
                    if (isProc)
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                    }

                    if (patameter != null && patameter.Length > 0)
                    {
                        foreach (SqlParameter parameter in patameter)
                        {
                            cmd.Parameters.Add(parameter);
                        }
                    }

                    object obj = null;
                    try
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        obj = cmd.ExecuteScalar();
                        if ((object.Equals(obj, null)) || (object.Equals(obj, DBNull.Value)))
                        {
                            obj = null;
                        }
                    }
                    catch (Exception ex)
                    {

                        PubFunction.ErrorLogPrint(sqlString, ex.Message);
                    }
                    finally
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                    return obj;
                }
            }
        }
        /// <summary>
        /// Combines the given connection string with the parameterised GetSingle.
        /// </summary>
        public static object GetSingle(string sqlString, string conStr, bool isProc, SqlParameter[] patameter)
        {
            using (SqlConnection conn = new SqlConnection(conStr))
            {
                using (SqlCommand cmd = new SqlCommand(sqlString, conn))
                {
                    if (isProc)
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                    }

                    if (patameter != null && patameter.Length > 0)
                    {
                        foreach (SqlParameter parameter in patameter)
                        {
                            cmd.Parameters.Add(parameter);
                        }
                    }

                    object obj = null;
                    try
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        obj = cmd.ExecuteScalar();
                        if ((object.Equals(obj, null)) || (object.Equals(obj, DBNull.Value)))
                        {
                            obj = null;
                        }
                    }
                    catch (Exception ex)
                    {

                        PubFunction.ErrorLogPrint(sqlString, ex.Message);
                    }
                    finally
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                    return obj;
                }
            }
        }
        #endregion
        #region 查询语句#事务#无参
        /// <summary>
        /// Runs the statements in list order on one command inside one transaction. The first
        /// failing statement stops the loop and rolls back the earlier ones, and the method returns
        /// false. Opening the connection and BeginTransaction sit outside the try, so a connection
        /// failure throws to the caller. An empty list commits an empty transaction and returns
        /// true, while a null list throws inside the try and returns false.
        /// </summary>
        public static bool ExecuteTran(List<string> cmdList)
        {
            bool result = false;

            using (SqlConnection conn = new SqlConnection(connString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                SqlTransaction trans = conn.BeginTransaction();

                try
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    foreach (string cmdStr in cmdList)
                    {
                        cmd.CommandText = cmdStr;
                        cmd.ExecuteNonQuery();
                    }
                    result = true;
                    trans.Commit();

                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint("事务执行", ex.Message);
                    // Undoes every statement already run in this transaction.
                    trans.Rollback();

                }
                return result;

            }
        }
        /// <summary>
        /// Same as the other ExecuteTran but against the given connection string.
        /// </summary>
        public static bool ExecuteTran(List<string> cmdList, string conStr)
        {
            using (SqlConnection conn = new SqlConnection(conStr))
            {
                bool result = false;
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                SqlTransaction trans = conn.BeginTransaction();

                try
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    foreach (string cmdStr in cmdList)
                    {
                        cmd.CommandText = cmdStr;
                        cmd.ExecuteNonQuery();
                    }
                    result = true;
                    trans.Commit();

                }
                catch (Exception ex)
                {

                    PubFunction.ErrorLogPrint("事务执行", ex.Message);
                    trans.Rollback();

                }
                return result;

            }
        }
        #endregion
        #endregion
    }
}
