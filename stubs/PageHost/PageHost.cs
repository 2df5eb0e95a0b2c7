// Stand-in for the ASP.NET host of SampleAsyncWebClient. Mono's own host would crash on the
// page's reply, since its Page.EndAsyncTaskCallback takes the async result's AsyncState for a
// PageAsyncTask. This host does ASP.NET's part for one request: it starts the application with
// Web.config as its configuration, fills the two text boxes from its arguments, clicks Ping, runs
// the async task the page registered (its begin handler, then its end handler with the begin
// handler's IAsyncResult), prints the response and ends the application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PageHost
{
    public static class Program
    {
        private const string ApplicationDomainName = "web application";

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: PageHost.exe <web application folder> <message> <destination address>");
                return 2;
            }

            if (AppDomain.CurrentDomain.FriendlyName != ApplicationDomainName)
            {
                string applicationFolder = Path.GetFullPath(args[0]);
                var setup = new AppDomainSetup
                                {
                                    ApplicationBase = applicationFolder,
                                    PrivateBinPath = "bin",
                                    ConfigurationFile = Path.Combine(applicationFolder, "Web.config")
                                };
                int exitCode = AppDomain.CreateDomain(ApplicationDomainName, null, setup)
                    .ExecuteAssembly(Assembly.GetExecutingAssembly().Location, args);
                // The messaging provider's connection threads would keep the process alive, as a
                // web server keeps them; the request is done.
                Environment.Exit(exitCode);
            }

            var application = new HostedApplication();
            application.Start();
            try
            {
                new HostedPage().Ping(args[1], args[2]);
            }
            finally
            {
                application.End();
            }
            return 0;
        }
    }

    internal class HostedApplication : SampleAsyncWebClient.Global
    {
        public void Start()
        {
            Application_Start(this, EventArgs.Empty);
        }

        public void End()
        {
            Application_End(this, EventArgs.Empty);
        }
    }

    internal class HostedPage : SampleAsyncWebClient._Default
    {
        public void Ping(string message, string destinationAddress)
        {
            // The request's context, request and response, which the page keeps in fields of its own.
            var context = new HttpContext(new HttpRequest("Default.aspx", "http://localhost/Default.aspx", ""),
                                          new HttpResponse(Console.Out));
            foreach (FieldInfo field in typeof(Page).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(HttpContext))
                    field.SetValue(this, context);
                else if (field.FieldType == typeof(HttpRequest))
                    field.SetValue(this, context.Request);
                else if (field.FieldType == typeof(HttpResponse))
                    field.SetValue(this, context.Response);
            }
            txtMessage = new TextBox { Text = message };
            txtDestinationAddress = new TextBox { Text = destinationAddress };
            btnPing = new Button();

            btnPing_Click(btnPing, EventArgs.Empty);

            foreach (PageAsyncTask task in RegisteredTasks())
            {
                IAsyncResult result = task.BeginHandler(this, EventArgs.Empty, null, task.State);
                if (result.AsyncWaitHandle.WaitOne(AsyncTimeout))
                    task.EndHandler(result);
                else if (task.TimeoutHandler != null)
                    task.TimeoutHandler(result);
            }
            Response.Flush();
            Console.WriteLine();
        }

        /// <summary>
        /// The tasks RegisterAsyncTask keeps in the page's own lists.
        /// </summary>
        private IEnumerable<PageAsyncTask> RegisteredTasks()
        {
            return typeof(Page).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.FieldType == typeof(List<PageAsyncTask>))
                .SelectMany(f => (IEnumerable<PageAsyncTask>)f.GetValue(this) ?? new PageAsyncTask[0])
                .ToList();
        }
    }
}
