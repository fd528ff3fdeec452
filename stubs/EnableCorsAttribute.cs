// Stand-in for System.Web.Http.Cors.EnableCorsAttribute (Microsoft.AspNet.WebApi.Cors is not served here):
// a filter that puts the CORS headers it is given on each response of the controller it marks.
using System.Web.Http.Filters;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class EnableCorsAttribute : ActionFilterAttribute
    {
        private readonly string _origins, _headers, _methods, _exposedHeaders;

        public EnableCorsAttribute(string origins, string headers, string methods, string exposedHeaders)
        {
            _origins = origins;
            _headers = headers;
            _methods = methods;
            _exposedHeaders = exposedHeaders;
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            Net.Http.Headers.HttpResponseHeaders headers = actionExecutedContext.Response?.Headers;
            if (headers == null) return;
            headers.Add("Access-Control-Allow-Origin", _origins);
            headers.Add("Access-Control-Allow-Headers", _headers);
            headers.Add("Access-Control-Allow-Methods", _methods);
            headers.Add("Access-Control-Expose-Headers", _exposedHeaders);
        }
    }
}
