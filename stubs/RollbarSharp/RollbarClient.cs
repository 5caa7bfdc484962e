// Stand-in for the Rollbar error-reporting client (RollbarSharp), which is not served: the members
// the parts call. A report is posted as JSON to the endpoint of the appSettings value
// "RollbarEndpoint"; without that setting nothing is sent.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RollbarSharp.Serialization;

namespace RollbarSharp
{
    public class Configuration
    {
        public Configuration(string accessToken)
        {
            AccessToken = accessToken;
            // Unlike RollbarSharp, which posts to the public Rollbar API by default, an unset
            // appSettings value here leaves Endpoint null, and Send then posts nothing.
            Endpoint = ConfigurationManager.AppSettings["RollbarEndpoint"];
        }

        public string AccessToken { get; }
        public string Endpoint { get; set; }
        public string Environment { get; set; }
        public string CodeVersion { get; set; }
    }

    public class RollbarClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Configuration configuration;

        public RollbarClient(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public Task SendException(Exception exception, string title, string level, Action<DataModel> modelAction)
        {
            var model = new DataModel(level, title) { Exception = exception.ToString() };
            return Send(model, modelAction);
        }

        public Task SendMessage(string message, string level, IDictionary<string, object> customData, Action<DataModel> modelAction)
        {
            var model = new DataModel(level, message) { Custom = customData };
            return Send(model, modelAction);
        }

        private Task Send(DataModel model, Action<DataModel> modelAction)
        {
            model.Environment = configuration.Environment;
            model.CodeVersion = configuration.CodeVersion;
            modelAction?.Invoke(model);
            if (string.IsNullOrEmpty(configuration.Endpoint))
            {
                return Task.FromResult(0);
            }
            var body = JsonConvert.SerializeObject(new { access_token = configuration.AccessToken, data = model });
            return Http.PostAsync(configuration.Endpoint, new StringContent(body, Encoding.UTF8, "application/json"));
        }
    }
}

namespace RollbarSharp.Serialization
{
    public class PersonModel
    {
        public string Id { get; set; }
        public string Username { get; set; }
    }

    /// <summary>
    /// One report: level, title, the exception or custom data, the person and the context.
    /// </summary>
    public class DataModel
    {
        public DataModel(string level, string title)
        {
            Level = level;
            Title = title;
        }

        public string Level { get; }
        public string Title { get; }
        public string Exception { get; set; }
        public string Environment { get; set; }
        public string CodeVersion { get; set; }
        public string Context { get; set; }
        public PersonModel Person { get; } = new PersonModel();
        public IDictionary<string, object> Custom { get; set; }
    }
}
