/*
 * Rejects a request with 401 before its action runs unless it sends Basic credentials equal to the
 * configured pair; setting Response is what stops the action.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace SelveVik.MyAttribute
{
    // HTTP Basic credentials of the EDC terminals, checked against ApiUser and ApiPassword in Web.config.
    public class NorneroAuthorizeAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            AuthenticationHeaderValue auth = actionContext.Request.Headers.Authorization;
            string credentials = ConfigurationManager.AppSettings["ApiUser"] + ":" + ConfigurationManager.AppSettings["ApiPassword"];
            // The scheme is compared ignoring case, but the token must equal the Base64 of user,
            // colon, password exactly, padding and all.
            if (auth == null || !string.Equals(auth.Scheme, "Basic", StringComparison.OrdinalIgnoreCase)
                || auth.Parameter != Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)))
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            }
        }
    }
}
