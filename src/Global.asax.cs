/*
 * Application class for the site; its start handler does no work.
 */
using System;
using System.Web;

namespace PYRefresh
{
    public class Global : System.Web.HttpApplication
    {

        private void Application_Start(object sender, EventArgs e)
        {

        }

  
    }
}
