// Stand-in for the cloud that the cache service talks to: one local program serving, from its data
// folder, the model service operations the cache service calls, signed resource URIs and their
// files, and the cloud settings JSON. Settings: cloudservice.json (or the path given as argument).
using System;
using System.IO;
using System.Threading;

namespace CloudService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = CloudSettings.Load(args.Length > 0 ? args[0] : CloudSettings.DefaultPath());
            using (var host = new CloudHost(settings))
            {
                host.Start();
                Console.WriteLine($"Cloud stand-in serving {settings.DataFolder} at {settings.Url}");
                Console.WriteLine($"  model service  {settings.Url}ModelService2015/ModelService.svc/basichttpbuffer (and basichttpstream)");
                Console.WriteLine($"  settings JSON  {settings.Url}settings");
                Console.WriteLine($"  gateway        {settings.Url}gateway/");
                Console.WriteLine($"  PubNub relay   {settings.Url}pubnub/");
                Console.WriteLine($"  sign-in token  {settings.Token} for user {settings.UserId}");
                Console.WriteLine("Press Ctrl+C to stop.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
        }
    }
}
