using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PYRefresh
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if(!this.Page.IsPostBack)
            {
                try
                {
                    // The signed-in account is read only on the first request and kept in
                    // ViewState. Later postbacks, including row updates, take the user name from
                    // ViewState. LOGON_USER holds the Windows account on IIS and the signed-in name
                    // behind any other host, where LogonUserIdentity is not implemented.
                    string UserName = Request.ServerVariables["LOGON_USER"];
                    if (!string.IsNullOrEmpty(UserName))
                    {
                        lblUser.Text = "Logged in as: " + UserName;
                        ViewState["UserName"] = UserName;
                    }
                }
                catch(Exception ex)
                { }

               
            }
            //set the error label visibility to false.
            lblError.Visible = false;
            // Runs on every request, so an error from an earlier postback is cleared before the
            // current handlers run.
            lblError.Text = string.Empty;

        }

        protected void ddlPlants_SelectedIndexChanged(object sender, EventArgs e)
        {
            //retrieve the data for the selected plant
            RefreshData();

        }

        private string GetConnection()
        {
            string connStr =  string.Empty;
            //retrieve the connection string
            try
            {
                // The connection string is looked up by the display text of the selected plant, so
                // each plant name must match a connectionStrings entry exactly. A missing entry
                // returns an empty string and shows the error label.
                connStr = ConfigurationManager.ConnectionStrings[ddlPlants.SelectedItem.Text].ToString();
            }
            catch (Exception ex)
            {
                lblError.Text = "Plant Connection not found.";
                lblError.Visible = true;
            }
            return connStr;
        }

        private void RefreshData()
        {
            //clear the grid and rebind the data
            gvDB.DataSource = null;
            gvDB.DataBind();
            // The grid stays empty until a non-blank plant is selected.
            if (ddlPlants.SelectedIndex != -1 && !string.IsNullOrEmpty(ddlPlants.SelectedItem.Text))
            {
                //retrieve the connection string
                string connStr =  GetConnection();

                //get Database data; without a connection string GetConnection has already shown the error
                DataSet ds = string.IsNullOrEmpty(connStr) ? null : DataUtils.GetDataSet(connStr, "usp_PYRefreshSelect", CommandType.StoredProcedure);

                if (ds != null && ds.Tables.Count > 0)
                {
                    //rebind the grid.
                    gvDB.DataSource = ds;
                    gvDB.DataBind();
                }

            }

        }

      

        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            RefreshData();
        }

        protected void gvDB_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // Set the edit index.
            gvDB.EditIndex = e.NewEditIndex;
            // Bind data to the GridView control.
            RefreshData();
        }

        protected void gvDB_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Exit edit mode and refresh data.
            e.Cancel = true;
            // EditIndex is reset before rebinding so the grid leaves edit mode.
            gvDB.EditIndex = -1;
            RefreshData();
        }

        protected void gvDB_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            GridViewRow row = gvDB.Rows[e.RowIndex];

            //get the primary ky so we can update it
            long CopyParamsID = long.Parse(gvDB.DataKeys[e.RowIndex].Value.ToString());

            //get the checkbox control
            CheckBox updatedNeedProcess = (CheckBox)row.FindControl("chkBoxNeedProcess");

            //update the db
            string connStr = GetConnection();

            SqlParameter[] commandParameters = new SqlParameter[3]
                {
                    new SqlParameter("@CopyParamsID",CopyParamsID),
                    new SqlParameter("@NeedProcess", updatedNeedProcess.Checked),
                    new SqlParameter("@userName", ViewState["UserName"].ToString())
                };
            

            // Without a connection string GetConnection has already shown the error, so nothing is saved.
            if (!string.IsNullOrEmpty(connStr))
            {
                DataUtils.GetExecNonQry(connStr, "usp_PYRefreshUpdate", System.Data.CommandType.StoredProcedure, ref commandParameters);
            }


            // Exit edit mode and rebind the grid.
            e.Cancel = true;
            gvDB.EditIndex = -1;
            RefreshData();
        }

        protected void btnStartJob_Click(object sender, EventArgs e)
        {
            //retrieve the connection string
            string connStr = GetConnection();

            // The job runs asynchronously in SQL Server Agent on the selected plant's server. This
            // call only starts it and does not wait for it to finish. Without a connection string
            // GetConnection has already shown the error, so nothing is sent.
            if (!string.IsNullOrEmpty(connStr))
            {
                DataUtils.GetExecNonQry(connStr, "exec msdb.dbo.sp_start_job @job_name = 'RefreshTest'", CommandType.Text);
            }
        }
    }
}
