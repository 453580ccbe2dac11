/*
 * Sets up log4net from the application's config file through XmlConfigurator.Configure each time a
 * new session starts. All other application and session events are empty.
 */
using System;
using log4net.Config;

namespace PasswordChangerWEB
{
    public class Global : System.Web.HttpApplication
    {
        #region EVENTS
        protected void Application_Start(object sender, EventArgs e) { }

        protected void Session_Start(object sender, EventArgs e)
        {
            XmlConfigurator.Configure();
        }

        protected void Application_BeginRequest(object sender, EventArgs e) { }

        protected void Application_AuthenticateRequest(object sender, EventArgs e) { }

        protected void Application_Error(object sender, EventArgs e) { }

        protected void Session_End(object sender, EventArgs e) { }

        protected void Application_End(object sender, EventArgs e) { }
        #endregion
    }
}
