/*
 * Runs SQL Server commands for the site's pages. Each call opens its own connection from the given
 * connection string and closes it before returning, so no state is shared between calls. The two
 * GetDataSet overloads fill a DataSet through a SqlDataAdapter. The GetExecNonQry overloads
 * execute a command that returns no rows, and GetExecScalar returns a single value. Every method
 * allows 300 seconds per command. The overloads that take a parameter array copy onto the command
 * only the parameters whose Value is not DBNull.Value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace PYRefresh
{
    public class DataUtils
    {
        /// <summary>
        /// Fills a DataSet from the command, with parameters support
        /// </summary>
        public static DataSet GetDataSet(string connStr, string sCommand, CommandType CmdType, ref SqlParameter[] oParameters)
        {
            SqlConnection oConnection = new SqlConnection(connStr);
            SqlCommand oCommand = null;
            SqlDataAdapter adapter = null;
            DataSet oDataSet = new DataSet();
            try
            {
                oCommand = new SqlCommand(sCommand, oConnection);
                oCommand.CommandType = CmdType;
                // The timeout is in seconds, so a command can run for up to five minutes before
                // the call fails.
                oCommand.CommandTimeout = 300;

                if (oParameters != null)
                {
                    foreach (SqlParameter par in oParameters)
                    {
                        // A parameter set to DBNull.Value is left off the command entirely. A
                        // stored procedure then uses that parameter's declared default instead of
                        // receiving NULL, and fails if the parameter has no default.
                        if (par.Value != System.DBNull.Value)
                        {
                            oCommand.Parameters.Add(par);
                        }
                    }
                }

                adapter = new SqlDataAdapter(oCommand);
                // Fill opens the closed connection itself and closes it again afterwards. Each
                // result set becomes its own table, so a DataSet with no tables means the command
                // returned no result set.
                adapter.Fill(oDataSet);

                return oDataSet;
            }
            catch (Exception ex)
            {
                // Any failure, including connection and SQL errors, is rethrown as a plain
                // Exception whose message is this method's name followed by the original message
                // text.
                throw new Exception("GetDataSet failed " + ex.Message);
            }

            finally
            {
                if (oCommand != null) oCommand.Dispose();
                if (adapter != null) adapter.Dispose();
                // This runs whether the command succeeds or fails, and closing a connection that
                // is already closed does nothing.
                oConnection.Close();
            }
        }

        /// <summary>
        /// Works the same as the overload above but adds no parameters, for commands that take
        /// none.
        /// </summary>
        public static DataSet GetDataSet(string connStr, string sCommand, CommandType CmdType)
        {
            SqlConnection oConnection = new SqlConnection(connStr);
            SqlCommand oCommand = null;
            SqlDataAdapter adapter = null;
            DataSet oDataSet = new DataSet();
            try
            {
                oCommand = new SqlCommand(sCommand, oConnection);
                oCommand.CommandType = CmdType;
                oCommand.CommandTimeout = 300;

                adapter = new SqlDataAdapter(oCommand);
                adapter.Fill(oDataSet);

                return oDataSet;
            }
            catch (Exception ex)
            {
                throw new Exception("GetDataSet failed " + ex.Message);
            }
            finally
            {
                if (oCommand != null) oCommand.Dispose();
                if (adapter != null) adapter.Dispose();
                oConnection.Close();
            }
        }

        public static void GetExecNonQry(string connStr, string sCommand, CommandType CmdType)
        {
            SqlConnection oConnection = new SqlConnection(connStr);
            SqlCommand oCommand = null;
            try
            {
                // The connection is opened here explicitly because, unlike Fill, ExecuteNonQuery
                // requires an already open connection.
                oConnection.Open();
                oCommand = new SqlCommand(sCommand, oConnection);
                oCommand.CommandType = CmdType;
                oCommand.CommandTimeout = 300;
                oCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("GetExecNonQty failed " + ex.Message);
            }
            finally
            {
                if (oCommand != null) oCommand.Dispose();
                oConnection.Close();
            }
        }

        /// <summary>
        /// The parameter array is passed by ref but is never reassigned here; its elements are
        /// added to the command under the same DBNull rule as above.
        /// </summary>
        public static void GetExecNonQry(string connStr, string sCommand, CommandType CmdType, ref SqlParameter[] oParameters)
        {
            SqlConnection oConnection = new SqlConnection(connStr);
            SqlCommand oCommand = null;
            try
            {
                oConnection.Open();
                oCommand = new SqlCommand(sCommand, oConnection);
                oCommand.CommandType = CmdType;
                oCommand.CommandTimeout = 300;

                if (oParameters != null)
                {
                    foreach (SqlParameter par in oParameters)
                    {
                        if (par.Value != System.DBNull.Value)
                        {
                            oCommand.Parameters.Add(par);
                        }
                    }
                }
                oCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("GetExecNonQty failed " + ex.Message);
            }
            finally
            {
                if (oCommand != null) oCommand.Dispose();
                oConnection.Close();
            }
        }

        public static object GetExecScalar(string connStr, string sCommand, CommandType CmdType, ref SqlParameter[] oParameters)
        {
            SqlConnection oConnection = new SqlConnection(connStr);
            SqlCommand oCommand = null;
            try
            {
                oConnection.Open();
                oCommand = new SqlCommand(sCommand, oConnection);
                oCommand.CommandType = CmdType;
                oCommand.CommandTimeout = 300;

                if (oParameters != null)
                {
                    foreach (SqlParameter par in oParameters)
                    {
                        if (par.Value != System.DBNull.Value)
                        {
                            oCommand.Parameters.Add(par);
                        }
                    }
                }

                // ExecuteScalar returns the first column of the first row and ignores the rest, or
                // returns null when the command returns no rows.
                return oCommand.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw new Exception("GetExecScalar failed " + ex.Message);
            }
            finally
            {
                if (oCommand != null) oCommand.Dispose();
                oConnection.Close();
            }
        }
    }
}
