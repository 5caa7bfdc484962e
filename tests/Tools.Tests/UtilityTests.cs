using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using ZenveVia.Common.Tools;
using Xunit;

namespace Tools.Tests
{
    public class UtilityTests
    {
        public enum Color
        {
            [EnumMember(Value = "dark-red")] DarkRed,
            Blue
        }

        public class Flags
        {
            [JsonConverter(typeof(BooleanJsonConverter))]
            public bool Enabled { get; set; }
        }

        [Fact]
        public void OnlyTheHighestPriorityDueCallbacksRunAtATick()
        {
            var calls = new List<string>();
            using (SleepAwareTimer
                .Add(1, TimeSpan.FromMilliseconds(300), _ => { lock (calls) calls.Add("low"); })
                .Add(5, TimeSpan.FromMilliseconds(300), _ => { lock (calls) calls.Add("high"); })
                .Create(TimeSpan.FromMilliseconds(100)))
            {
                // The first poll runs on the thread pool, which may start late on a busy machine.
                SpinWait.SpinUntil(() => { lock (calls) return calls.Count > 0; }, TimeSpan.FromSeconds(5));
            }

            // Both callbacks share a 300 ms interval, so they fall due on the same 100 ms poll and
            // only priority 5 runs.
            lock (calls) Assert.Equal(new[] { "high" }, calls);
            // An interval shorter than the poll period is rejected when the timer is created.
            Assert.Throws<ArgumentException>(() => SleepAwareTimer.Add(1, TimeSpan.FromMilliseconds(10), _ => { }).Create(TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public async Task SideEffectsWrapTheActionInTheOrderAdded()
        {
            var steps = new List<string>();
            var result = await SideEffectsBuilderAsync<int>.Create()
                .AddSideEffect(async next => { steps.Add("outer in"); var r = await next(); steps.Add("outer out"); return r + 1; })
                .AddSideEffect(async next => { steps.Add("inner in"); var r = await next(); steps.Add("inner out"); return r * 10; })
                .Execute(() => { steps.Add("action"); return Task.FromResult(4); });

            // The inner side effect is closest to the action: 4 * 10 = 40, then the outer one adds
            // 1.
            Assert.Equal(41, result);
            Assert.Equal(new[] { "outer in", "inner in", "action", "inner out", "outer out" }, steps);
        }

        [Fact]
        public void TheUpdaterFeedIsParsedAndFilteredToNewerVersions()
        {
            // The feed mixes CRLF and LF endings, a line with no tabs, a line with a fourth field
            // and a line whose version does not parse; only the first and third lines survive.
            var feed = "App-1.2.3-full.nupkg\t1.2.3\tAAA\r\nbroken line\nApp-1.3.0.7-delta.nupkg\t1.3.0.7\tBBB\t50\nApp-x.nupkg\tx.y\tCCC\n";

            var releases = SquirrelLikeUpdaterUtils.Parse(feed).Value;
            var newer = SquirrelLikeUpdaterUtils.FilterNewVersions(releases, new Version(1, 2, 3)).Value;

            Assert.Equal(new[] { "App-1.2.3-full.nupkg", "App-1.3.0.7-delta.nupkg" }, releases.Select(r => r.Name));
            Assert.Equal(new Version(1, 3, 0), releases[1].Version);
            Assert.Equal("BBB", releases[1].Hash);
            Assert.Equal(new[] { "App-1.3.0.7-delta.nupkg" }, newer.Select(r => r.Name));
        }

        [Fact]
        public void JsonBooleansAndEnumNamesAreReadInTheirForms()
        {
            // Padding and letter case are ignored.
            Assert.True(JsonConvert.DeserializeObject<Flags>("{\"Enabled\": \" Yes \"}").Enabled);
            Assert.False(JsonConvert.DeserializeObject<Flags>("{\"Enabled\": 0}").Enabled);
            Assert.True(JsonConvert.DeserializeObject<Flags>("{\"Enabled\": true}").Enabled);

            Assert.Equal("dark-red", EnumSerializationUtil.Serialize<Color>(Color.DarkRed));
            Assert.Equal("Blue", EnumSerializationUtil.Serialize<Color>(Color.Blue));
            // A value with no named member serializes as "0".
            Assert.Equal("0", EnumSerializationUtil.Serialize<Color>((Color)7));
            Assert.Equal(Color.DarkRed, EnumSerializationUtil.Deserialize<Color>("dark-red"));
            Assert.Equal(Color.Blue, EnumSerializationUtil.Deserialize<Color>("1"));
            // An unknown name falls back to the member with value 0.
            Assert.Equal(Color.DarkRed, EnumSerializationUtil.Deserialize<Color>("unknown"));
        }

        [Fact]
        public void TimeSpanTextListsTheNonZeroParts()
        {
            // The same method name exists in two namespaces, so each call is fully qualified.
            Assert.Equal("1 day 2 hours 5 seconds", ZenveVia.Common.Tools.TimeSpanExtensions.ToHumanReadableString(new TimeSpan(1, 2, 0, 5)));
            Assert.Equal("1 minute 1 millisecond", ZenveVia.Common.Tools.TimeSpanExtensions.ToHumanReadableString(new TimeSpan(0, 0, 1, 0, 1)));
            // Negative spans give an empty string.
            Assert.Equal("", ZenveVia.Common.Tools.TimeSpanExtensions.ToHumanReadableString(TimeSpan.FromMinutes(-5)));
            Assert.Equal("1 day 2 hours", System.TimeSpanExtensions.ToHumanReadableString(TimeSpan.FromHours(26)));
        }

        [Fact]
        public void TheNthWeekdayIsFoundInThisMonthOrTheNext()
        {
            // The second Tuesday of December 2026 is the 8th.
            Assert.Equal(new DateTime(2026, 12, 8), DateTimeUtils.FindNextDayOfWeekFromDate(new DateTime(2026, 12, 1), DayOfWeek.Tuesday, 2));
            // A start date that is itself the target day counts, but only at midnight.
            Assert.Equal(new DateTime(2026, 12, 8), DateTimeUtils.FindNextDayOfWeekFromDate(new DateTime(2026, 12, 8), DayOfWeek.Tuesday, 2));
            // Past it, the second Tuesday of January 2027, the 12th.
            Assert.Equal(new DateTime(2027, 1, 12), DateTimeUtils.FindNextDayOfWeekFromDate(new DateTime(2026, 12, 8, 10, 0, 0), DayOfWeek.Tuesday, 2));
        }

        [Fact]
        public async Task StaTasksRunOnASingleThreadedApartmentThread()
        {
            var apartment = await TaskUtils.StartSTATask(() => Thread.CurrentThread.GetApartmentState());
            // Not awaited here, so the exception has to surface through the returned task.
            var failing = TaskUtils.StartSTATask(() => throw new InvalidOperationException("inside"));

            Assert.Equal(ApartmentState.STA, apartment);
            await Assert.ThrowsAsync<InvalidOperationException>(() => failing);
        }

        [Fact]
        public void ARegistryStringIsReadAndAMissingKeyIsReportedOrAllowed()
        {
            // A fresh key per run keeps repeated or parallel runs apart; the finally block removes
            // it.
            var keyPath = @"Software\ToolsTests\" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("Name", "value");
            }
            var registry = new CommonRegistryService();

            try
            {
                Assert.Equal("value", registry.GetString(RegistryHive.CurrentUser, RegistryView.Default, keyPath, "Name").Value);
                // With allowMissing, a missing key is a success with a null value.
                Assert.Null(registry.GetString(RegistryHive.CurrentUser, RegistryView.Default, keyPath + "x", "Name", allowMissing: true).Value);
                Assert.True(registry.GetString(RegistryHive.CurrentUser, RegistryView.Default, keyPath + "x", "Name").IsFailure);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyPath);
            }
        }
    }
}
