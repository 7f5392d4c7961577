/*
 * Registers one default MVC route at application start, so a bare URL opens the SignIn
 * controller's Index action and the id segment is optional.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Web_App_Licensing
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "SignIn", action = "Index", id = UrlParameter.Optional });
        }
    }
}
