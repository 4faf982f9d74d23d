/*
 * Code-behind for the site master page, which supplies the MainContent placeholder; its init and
 * load handlers are empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

    namespace PYRefresh
    {
        public partial class SiteMaster : System.Web.UI.MasterPage
        {
            protected void Page_Init(object sender, EventArgs e)
            { }
            protected void Page_Load(object sender, EventArgs e)
            { }

        }

    }
