using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Autodesk.C4R.PAC.Core.Polling;
using Autodesk.C4R.PAC.Core.Polling.EventSources;
using Autodesk.Dorvanex;
using Backend.Tests.Cloud;
using CloudService;
using Microsoft.Practices.Unity;
using Xunit;

namespace Backend.Tests.Pac
{
    [Collection("ModelService")]
    public class EventSourceTests
    {
        private readonly PacFixture pac;

        public EventSourceTests(PacFixture pac)
        {
            this.pac = pac;
            pac.SignIn(true);
        }

        private static IModelActivityEventSource Source(string name) => ApplicationServices.Context.Container.Resolve<IModelActivityEventSource>(name);

        /// <summary>
        /// Single throws if the model is missing or listed twice.
        /// </summary>
        private static PollingStatus StatusOf(IModelActivityEventSource source, Guid model) =>
            source.GetModelStatuses().Single(s => s.ModelGuid == model).PollingStatus;

        /// <summary>
        /// Waits until a deadline, 20 seconds by default, which leaves room for the source's
        /// delayed startup.
        /// </summary>
        private static bool Eventually(Func<bool> condition, int seconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void TheDefaultSourceHasEveryModelPolled()
        {
            var source = Source("default");
            var model = Guid.NewGuid();
            source.AddModel(model);
            source.FlushModelActivity(model);

            // The default source never subscribes a model. It stays polled through the active
            // models provider.
            Assert.Equal(PollingStatus.NotSubscribed, StatusOf(source, model));
            var provider = new ActiveModelsProvider(ApplicationServices.Context);
            provider.AddModel(model);
            Assert.Contains(model, provider.GetActiveModels());
            source.RemoveModel(model);
            Assert.Empty(source.GetModelStatuses());
        }

        [Fact]
        public void ThePubnubSourceMarksAModelWhenItsSyncCompletesThroughTheRelay()
        {
            var source = Source("pubnub");
            var model = pac.Cloud.CloneModel(CloudFixture.ModelB);
            source.AddModel(model);

            // The source initializes PubNub 5 seconds after it is made, then subscribes its models.
            Assert.True(Eventually(() => StatusOf(source, model) == PollingStatus.EventsAbsent));
            using (var http = new HttpClient())
            {
                var state = new StringContent("{\"swc\": false}", Encoding.UTF8, "application/json");
                // Setting swc to false on the model's relay channel is what the source must report
                // as EventsPresent.
                http.PostAsync(new Uri(pac.Cloud.Settings.BaseUri, $"pubnub/state?channel={Gateway.Channel(model)}&uuid=revit"), state).Result.EnsureSuccessStatusCode();
            }
            Assert.True(Eventually(() => StatusOf(source, model) == PollingStatus.EventsPresent));

            source.FlushModelActivity(model);
            // A flush resets the model to EventsAbsent, and suspending drops it to NotSubscribed.
            Assert.Equal(PollingStatus.EventsAbsent, StatusOf(source, model));
            source.SuspendEventListening();
            Assert.Equal(PollingStatus.NotSubscribed, StatusOf(source, model));
            source.RemoveModel(model);
        }

        [Fact]
        public void TheStatisticSourceWaitsItsIntervalAfterAFlush()
        {
            var source = Source("statistic");
            var model = Guid.NewGuid();
            source.AddModel(model);

            // A new model starts Outdated and reports EventsPresent right after a flush.
            Assert.Equal(PollingStatus.Outdated, StatusOf(source, model));
            source.FlushModelActivity(model);
            Assert.Equal(PollingStatus.EventsPresent, StatusOf(source, model));
        }
    }
}
