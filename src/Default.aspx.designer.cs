namespace PYRefresh
{
    public partial class _Default
    {
        protected global::System.Web.UI.WebControls.Image img;

        protected global::System.Web.UI.WebControls.Panel pan;

        protected global::System.Web.UI.WebControls.Label lblPlant;

        protected global::System.Web.UI.WebControls.DropDownList ddlPlants;

        protected global::System.Web.UI.WebControls.Button btnRefresh;

        protected global::System.Web.UI.WebControls.Button btnStartJob;

        protected global::System.Web.UI.WebControls.Label lblError;

        protected global::System.Web.UI.WebControls.GridView gvDB;

        protected global::System.Web.UI.WebControls.Label lblUser;
    }
}
