/*
 * Runs SQL Server commands through three static helpers. Each one opens its own connection from
 * the shared connection string, attaches the given parameters, runs once and disposes everything
 * before returning. FromDbValue and ToDbValue convert between DBNull.Value and null for values
 * read from or passed to these commands.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;


using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace WxHelper.Common
{
  public class SQLHelper
    {
      /// <summary>
      /// This is evaluated once, on first use of the class, and shared by every call; if it throws,
      /// every later use of the class fails with a type initialization error.
      /// </summary>
      public static readonly string connstr = MyHRDAL.THRDAL.GetConnectString2();

      public static int ExecuteNonQuery(string sql, params SqlParameter[] parameters)
      {
          using (SqlConnection conn = new SqlConnection(connstr))
          {
              conn.Open();
              using (SqlCommand cmd = conn.CreateCommand())
              {
                  cmd.CommandText = sql;

                  // When no parameters are passed, params supplies an empty array and nothing is
                  // added.
                  cmd.Parameters.AddRange(parameters);
                  return cmd.ExecuteNonQuery();
              }
          }
      }
      public static object ExecuteScalar(string sql, params SqlParameter[] parameters)
      {
          using (SqlConnection conn = new SqlConnection(connstr))
          {
              conn.Open();
              using (SqlCommand cmd = conn.CreateCommand())
              {
                  cmd.CommandText = sql;

                  cmd.Parameters.AddRange(parameters);
                  return cmd.ExecuteScalar();
              }
          }
      }
      public static DataTable ExecuteDataTable(string sql, params SqlParameter[] parameters)
      {
          using (SqlConnection conn = new SqlConnection(connstr))
          {
              conn.Open();
              using (SqlCommand cmd = conn.CreateCommand())
              {
                  cmd.CommandText = sql;

                  cmd.Parameters.AddRange(parameters);
                  SqlDataAdapter da = new SqlDataAdapter(cmd);
                  DataSet ds = new DataSet();
                  da.Fill(ds);
                  // Only the first result set is returned; a batch that produces no result set
                  // leaves Tables empty, and this index then throws.
                  return ds.Tables[0];
              }
          }
      }
     
      //DBNull.value 是SQLServer的可空类型。数据库能接受DBNull.value 但 .net不能接受。将DBnull.value 转化为null
      public static object FromDbValue(object value)
      {
          if (value == DBNull.Value)
          {
              return null;
          }
          return value;
      }
     
      //将null转化为DBnull.value给数据库
      public static object ToDbValue(object value)
      {
          if (value == null)
          {
              return DBNull.Value;
          }
          return value;
      }

    }
}
