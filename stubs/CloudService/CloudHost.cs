using System;
using System.Net;
using System.Threading.Tasks;

namespace CloudService
{
    /// <summary>
    /// One HttpListener on the settings' loopback URL, serving: the model service
    /// (/ModelService2015/ModelService.svc/&lt;binding&gt;), signed resource files (/resources/),
    /// the cloud settings JSON (/settings), the gateway REST calls (/gateway/) and the PubNub relay
    /// (/pubnub/).
    /// </summary>
    public sealed class CloudHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly CloudSettings settings;
        private readonly ModelService modelService;
        private readonly ResourceSigner resources;
        private readonly Gateway gateway;
        private readonly PubnubRelay relay = new PubnubRelay();

        public CloudHost(CloudSettings settings)
        {
            this.settings = settings;
            var data = new DataFolder(settings.DataFolder);
            resources = new ResourceSigner(settings, data);
            modelService = new ModelService(settings, data, resources);
            gateway = new Gateway(settings, data);
            listener.Prefixes.Add(settings.Url);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        private void Serve(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith("/ModelService2015/ModelService.svc/"))
                    modelService.Handle(context);
                else if (path.StartsWith("/resources/"))
                    resources.Handle(context);
                else if (path.StartsWith("/gateway/"))
                    gateway.Handle(context);
                else if (path.StartsWith("/pubnub/"))
                    relay.Handle(context);
                else if (path == "/settings")
                    SettingsDocument.Handle(context, settings.BaseUri);
                else
                    context.Response.StatusCode = 404;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{context.Request.HttpMethod} {path}: {e}");
                context.Response.StatusCode = 500;
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        public void Dispose() => listener.Close();
    }
}
