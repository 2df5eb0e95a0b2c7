/*
 * Sends a ping message typed on the page to an endpoint address over the shared message bus and
 * writes the reply into the response. The button click queues an async page task: BeginRequest
 * sends the request and EndRequest reads the completion result.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using SimpleServiceBus.Endpoints;
using SimpleServiceBus.Messages;
using SimpleServiceBus.Messages.Management.Monitoring;

namespace SampleAsyncWebClient
{
    public class _Default : System.Web.UI.Page 
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected TextBox txtMessage;
        protected TextBox txtDestinationAddress;
        protected Button btnPing;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btnPing_Click(object sender, EventArgs e)
        {
            // Only queues the work; ASP.NET calls BeginRequest later in the page lifecycle and
            // finishes rendering after EndRequest.
            RegisterAsyncTask(new PageAsyncTask(BeginRequest, EndRequest, null, null));
        }

        private void EndRequest(IAsyncResult ar)
        {
            var result = ar.AsyncState as SimpleServiceBus.Bus.CompletionResult;
            // When the async state is not a bus completion result, nothing is written.
            if (result == null)
                return;

            // This is a direct cast, so a reply of any other message type throws here.
            var message = (EndpointPingResponse) result.Message;

            // Encoding makes the reply appear as literal text rather than markup.
            Response.Write(HttpUtility.HtmlEncode(message.Message));
        }

        private IAsyncResult BeginRequest(object sender, EventArgs e, AsyncCallback cb, object extraData)
        {
            string message = txtMessage.Text;
            string destinationAddress = txtDestinationAddress.Text;

            var request = new EndpointPingRequest { Message = message };

            return Global.Endpoint.MessageBus
                .Send(request, destinationAddress)
                .Register(cb, null);
        }
    }
}
