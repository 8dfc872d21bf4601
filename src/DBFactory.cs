/*
 * Runs one query through a data adapter made by the named ADO.NET provider factory and returns the
 * rows as a DataTable. Failures are not thrown: the exception comes back through the ref parameter
 * and the result is null.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace SQLMgtConsole {
    class DBFactory {
        public DataTable fnExecDBCommonQuery(string strDBProvider,DbConnection dbcConnection, string strQueryString, ref Exception exErrHandle) {

            DataTable dt = new DataTable();
            try {
                // With a null connection or a blank provider name, nothing runs: an empty table
                // comes back and exErrHandle keeps the caller's value. A null provider name throws
                // here and is caught below.
                if (dbcConnection != null && !strDBProvider.Trim().Equals("")) {
                    dbcConnection.Open();
                    DbProviderFactory dbpf = DbProviderFactories.GetFactory(strDBProvider);

                    DbDataAdapter dda = dbpf.CreateDataAdapter();
                    dda.SelectCommand = dbcConnection.CreateCommand();

                    dda.SelectCommand.CommandText = strQueryString;
                    dda.Fill(dt);
                    exErrHandle = null;
                }
            } catch (SqlException sqlEx) {
                Console.WriteLine("sqlEx : " + sqlEx.Message + Environment.NewLine + sqlEx.StackTrace);
                exErrHandle = sqlEx;
                // Null rather than an empty table lets callers tell a failure apart from a query
                // with no rows.
                dt = null;
            } catch (Exception ex) {
                Console.WriteLine("Ex : " + ex.Message + Environment.NewLine + ex.StackTrace);
                exErrHandle = ex;
                dt = null;
            } finally {
                if (dbcConnection != null) {
                    // The connection is closed on every path but not disposed, so the caller still
                    // owns it and can reuse it.
                    dbcConnection.Close();
                }
            }
            return dt;
         }
     }
}
