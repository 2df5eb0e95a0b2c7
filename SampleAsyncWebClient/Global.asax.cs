using System;
using System.Configuration;
using System.Web;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Endpoint;

namespace SampleAsyncWebClient
{
    /// <summary>
    /// The application holds the endpoint of Web.config's "endpoint" section, started with the
    /// application and stopped with it.
    /// </summary>
    public class Global : HttpApplication
    {
        public static IMessagingEndpoint Endpoint { get; private set; }

        protected void Application_Start(object sender, EventArgs e)
        {
            Endpoint = ((EndpointConfiguration)ConfigurationManager.GetSection("endpoint")).CreateEndpoint();
            Endpoint.Start();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            Endpoint.Stop();
        }
    }
}
