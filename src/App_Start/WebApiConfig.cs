/*
 * Maps only attribute routes, so each controller action carries its own route.
 */
using System.Web.Http;

namespace SelveVik
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
        }
    }
}
