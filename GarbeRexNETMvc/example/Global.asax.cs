using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using GarbeRex.NET.Mvc;

namespace GarbeRexNETMvcExample
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}", new { controller = "Upload", action = "Index" });
            // Ahead of MVC's own Request.Files provider, so that the module's files are bound.
            ValueProviderFactories.Factories.Insert(0, new FileUploadValueProviderFactory());
        }
    }
}
