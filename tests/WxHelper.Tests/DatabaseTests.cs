/*
 * xUnit tests for settings read from the database and for DBHelp and SQLHelper, run against the
 * database named by the ConnectionString entry. Each data test makes its own uniquely named table,
 * so tests cannot see each other's rows. DBHelp is checked with and without an explicit connection
 * string and with text or procedure commands. Its failures must be logged to ErrorLog.txt and
 * answered with a default value; SQLHelper must throw instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using WxHelper.Common;
using Xunit;

namespace WxHelper.Tests
{
    /// <summary>
    /// Settings read from the database and the SQL helpers, against the SQL Server stand-in and its seed rows.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Read once when the type loads; a missing entry fails every test in the class.
        /// </summary>
        private static readonly string ConnString = MyHRDAL.THRDAL.GetConnectString2();

        private static string NewTable()
        {
            // A bracketed GUID gives a fresh, valid table name on each call.
            string table = "[T" + Guid.NewGuid().ToString("N") + "]";
            // ADO.NET reports -1 rows affected for DDL such as CREATE TABLE, so this expects
            // DBHelp to pass that count back unchanged.
            Assert.Equal(-1, DBHelp.ExecuteNonQuery($"CREATE TABLE {table} ([ID] INT, [Name] NVARCHAR(50), [Note] NVARCHAR(50) NULL)"));
            return table;
        }

        private static string ErrorLog()
        {
            // AppContext.BaseDirectory is the same folder PubFunction.ErrorLogPrint writes to; a
            // missing file reads as empty.
            string path = Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void AppSettingsFromTheSeedRows()
        {
            // Id 1 and id 2 select different agent rows; the expected values are the seed rows'
            // literal settings.
            SystemHelper helper = SystemHelper.Create("1");
            Assert.Equal("ww2d53cd650a876c06", helper.CorD);
            Assert.Equal("stubToken1000002", helper.token);
            Assert.Equal("D9LtRuiZ0i4/IkIznB3T7VhXwvJjaNONw6dcDRRlvd0", helper.EncodingAESKey);
            Assert.Equal("K7EAcroevFIm5vi7f331BwYaXkWhepmq1ECdl92wNim", Common.Common.GetEncodingAESKey(2));
            Assert.Equal("stubToken1000003", Common.Common.GetAppToken(2));
            Assert.Equal("ww2d53cd650a876c06", Common.Common.GetCorpId());
        }

        [Fact]
        public void AgentSecretByIdOrAgentId()
        {
            // Either the row id or the agentid works: "1" and "1000003" both resolve, while an
            // unknown "42" must throw IndexOutOfRangeException rather than give null.
            Assert.Equal("stub-app-1000002-secret", Common.Common.GetAgentSecret("1"));
            Assert.Equal("stub-app-1000003-secret", Common.Common.GetAgentSecret("1000003"));
            Assert.Throws<IndexOutOfRangeException>(() => Common.Common.GetAgentSecret("42"));
        }

        [Fact]
        public void DbHelpWritesAndReads()
        {
            string table = NewTable();
            // DBHelp's overloads in turn: default connection, explicit connection string, a bool
            // with parameters, and both. The bool is false for plain SQL text.
            Assert.Equal(1, DBHelp.ExecuteNonQuery($"INSERT INTO {table} ([ID], [Name]) VALUES (1, '张三')"));
            Assert.Equal(1, DBHelp.ExecuteNonQuery($"INSERT INTO {table} ([ID], [Name]) VALUES (2, '李四')", ConnString));
            Assert.Equal(1, DBHelp.ExecuteNonQuery($"INSERT INTO {table} ([ID], [Name]) VALUES (@ID, @Name)", false,
                new SqlParameter("@ID", 3), new SqlParameter("@Name", "王五")));
            // The UPDATE has no WHERE, so all three rows change and the count is 3.
            Assert.Equal(3, DBHelp.ExecuteNonQuery($"UPDATE {table} SET [Note] = @Note", ConnString, false, new SqlParameter("@Note", "在职")));

            // Query names its table "dataset" in the returned DataSet, which is what
            // Tables["dataset"] relies on.
            DataTable rows = DBHelp.Query($"SELECT [ID], [Name], [Note] FROM {table} ORDER BY [ID]").Tables["dataset"];
            Assert.Equal(new object[] { "张三", "李四", "王五" }, new[] { rows.Rows[0]["Name"], rows.Rows[1]["Name"], rows.Rows[2]["Name"] });
            Assert.Equal(1, DBHelp.Query($"SELECT * FROM {table} WHERE [ID] = 2", ConnString).Tables[0].Rows.Count);
            Assert.Equal("王五", DBHelp.Query($"SELECT [Name] FROM {table} WHERE [ID] = @ID", false, new[] { new SqlParameter("@ID", 3) }).Tables[0].Rows[0][0]);
            Assert.Equal(2, DBHelp.Query($"SELECT [Name] FROM {table} WHERE [ID] > @ID", ConnString, false, new[] { new SqlParameter("@ID", 1) }).Tables[0].Rows.Count);

            Assert.Equal("在职", DBHelp.GetSingle($"SELECT [Note] FROM {table} WHERE [ID] = 1"));
            Assert.Equal(3L, Convert.ToInt64(DBHelp.GetSingle($"SELECT COUNT(*) FROM {table}", ConnString)));
            Assert.Equal("李四", DBHelp.GetSingle($"SELECT [Name] FROM {table} WHERE [ID] = @ID", false, new[] { new SqlParameter("@ID", 2) }));
            // No matching row must give null from GetSingle, not DBNull.
            Assert.Null(DBHelp.GetSingle($"SELECT [Name] FROM {table} WHERE [ID] = @ID", ConnString, false, new[] { new SqlParameter("@ID", 9) }));
        }

        [Fact]
        public void TransactionCommitsAllOrNothing()
        {
            string table = NewTable();
            // The second batch fails on its second statement, so its first insert is rolled back
            // too: the count stays 2 and the failing SQL is logged.
            Assert.True(DBHelp.ExecuteTran(new List<string> { $"INSERT INTO {table} ([ID]) VALUES (1)", $"INSERT INTO {table} ([ID]) VALUES (2)" }));
            Assert.False(DBHelp.ExecuteTran(new List<string> { $"INSERT INTO {table} ([ID]) VALUES (3)", $"INSERT INTO [NoSuchTable] ([ID]) VALUES (4)" }, ConnString));
            Assert.Equal(2L, Convert.ToInt64(DBHelp.GetSingle($"SELECT COUNT(*) FROM {table}")));
            Assert.Contains("NoSuchTable", ErrorLog());
        }

        [Fact]
        public void FailuresAreLoggedAndGiveTheDefault()
        {
            string marker = "Missing" + Guid.NewGuid().ToString("N");
            // None of these throw: ExecuteNonQuery gives 0, Query a DataSet with no tables,
            // GetSingle null, and each logs its SQL.
            Assert.Equal(0, DBHelp.ExecuteNonQuery($"DELETE FROM [{marker}]"));
            Assert.Empty(DBHelp.Query($"SELECT * FROM [{marker}]").Tables);
            Assert.Null(DBHelp.GetSingle($"SELECT 1 FROM [{marker}]", ConnString));
            Assert.Contains("DELETE FROM [" + marker + "]", ErrorLog());
            Assert.Contains("SELECT 1 FROM [" + marker + "]", ErrorLog());

            // true runs the text as a stored procedure name; SQL Server's message for the missing
            // procedure must reach the log.
            Assert.Equal(0, DBHelp.ExecuteNonQuery("usp_" + marker, true, new SqlParameter("@ID", 1)));
            Assert.Contains("Could not find stored procedure 'usp_" + marker + "'", ErrorLog());
        }

        [Fact]
        public void SqlHelperWithParametersAndNulls()
        {
            string table = NewTable();
            // ToDbValue(null) must store NULL; FromDbValue must turn DBNull back into null and
            // pass other values through.
            Assert.Equal(1, SQLHelper.ExecuteNonQuery($"INSERT INTO {table} ([ID], [Name], [Note]) VALUES (@ID, @Name, @Note)",
                new SqlParameter("@ID", 1), new SqlParameter("@Name", "张三"), new SqlParameter("@Note", SQLHelper.ToDbValue(null))));
            Assert.Equal("张三", SQLHelper.ExecuteScalar($"SELECT [Name] FROM {table} WHERE [ID] = @ID", new SqlParameter("@ID", 1)));
            DataTable rows = SQLHelper.ExecuteDataTable($"SELECT [Name], [Note] FROM {table} WHERE [Name] = @Name", new SqlParameter("@Name", "张三"));
            Assert.Equal(DBNull.Value, rows.Rows[0]["Note"]);
            Assert.Null(SQLHelper.FromDbValue(rows.Rows[0]["Note"]));
            Assert.Equal("张三", SQLHelper.FromDbValue(rows.Rows[0]["Name"]));
            Assert.Throws<SqlException>(() => SQLHelper.ExecuteNonQuery("INSERT INTO [NoSuchTable] ([ID]) VALUES (@ID)", new SqlParameter("@ID", 1)));
        }
    }
}
