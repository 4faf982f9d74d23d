/*
 * Checks DataUtils' scalar, data-set and non-query helpers against the first plant's database
 * using only reads and failing calls, so no row changes. The failure test shows that each helper
 * turns a SQL error into a plain Exception whose message is the helper's own prefix followed by
 * the server's text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace PYRefresh.Tests
{
    /// <summary>
    /// DataUtils' calls against the first plant's stand-in; they leave its rows as they are.
    /// </summary>
    public class DataUtilsTests
    {
        /// <summary>
        /// There is no Initial Catalog, so the queries run in the login's default database;
        /// PageTests reuses this string to change a row directly.
        /// </summary>
        public const string Plant1 = "Data Source=127.0.0.1,14331;User ID=pyrefresh;Password=pyrefresh";
        /// <summary>
        /// TableName is the first column so that GetExecScalar returns it, while GetDataSet still
        /// gets CopyParamsID.
        /// </summary>
        private const string SelectById = "SELECT TableName, CopyParamsID FROM CopyParams WHERE CopyParamsID = @id";

        [Fact]
        public void GetExecScalarGivesTheFirstCellOrNullForNoRows()
        {
            // Row 2's TableName is expected to be Shipments.
            SqlParameter[] oParameters = { new SqlParameter("@id", 2L) };
            Assert.Equal("Shipments", DataUtils.GetExecScalar(Plant1, SelectById, CommandType.Text, ref oParameters));
            // An id that matches no row yields null, not DBNull.
            oParameters = new[] { new SqlParameter("@id", 99L) };
            Assert.Null(DataUtils.GetExecScalar(Plant1, SelectById, CommandType.Text, ref oParameters));
        }

        [Fact]
        public void GetDataSetPassesItsParameters()
        {
            SqlParameter[] oParameters = { new SqlParameter("@id", 2L) };
            // The single SELECT fills exactly one table, and only that row should match @id.
            DataTable oTable = DataUtils.GetDataSet(Plant1, SelectById, CommandType.Text, ref oParameters).Tables[0];
            Assert.Equal(1, oTable.Rows.Count);
            Assert.Equal(2L, oTable.Rows[0]["CopyParamsID"]);
        }

        [Fact]
        public void FailuresComeBackAsPlainExceptionsAndDBNullParametersAreLeftOff()
        {
            // @userName holds DBNull.Value, and the server then reports it as missing, which shows
            // the helper leaves such parameters off the command rather than sending NULL.
            SqlParameter[] oParameters = { new SqlParameter("@CopyParamsID", 2L), new SqlParameter("@NeedProcess", false), new SqlParameter("@userName", DBNull.Value) };
            Exception oError = Assert.Throws<Exception>(() => DataUtils.GetExecNonQry(Plant1, "usp_PYRefreshUpdate", CommandType.StoredProcedure, ref oParameters));
            Assert.StartsWith("GetExecNonQty failed Procedure or function 'usp_PYRefreshUpdate' expects parameter '@userName'", oError.Message);
            // This overload takes no parameter array.
            oError = Assert.Throws<Exception>(() => DataUtils.GetDataSet(Plant1, "usp_Missing", CommandType.StoredProcedure));
            Assert.StartsWith("GetDataSet failed Could not find stored procedure 'usp_Missing'.", oError.Message);
            // A null parameter array is accepted; the error here comes from the unknown column, so
            // only the prefix is checked.
            oParameters = null;
            oError = Assert.Throws<Exception>(() => DataUtils.GetExecScalar(Plant1, "SELECT Missing FROM CopyParams", CommandType.Text, ref oParameters));
            Assert.StartsWith("GetExecScalar failed ", oError.Message);
        }
    }
}
