/*
 * Implements IHttpModule with empty members. Init subscribes to no application events and Dispose
 * releases nothing, so registering the module has no effect on requests.
 */
using ServiceStack.Text;
using MiriTia.Common.Helpers;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Routing;

namespace MiriTia.Common.Infrastructure
{
    public class MiriTiaInfrastructureModule : IHttpModule
    {
        #region IHttpModule Members

        public MiriTiaInfrastructureModule()
        {
        }

        public void Init(HttpApplication context)
        {
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
