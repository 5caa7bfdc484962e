using System;
using System.IO;
using System.Linq;
using System.Threading;
using ZenveVia.Common.Tools;
using ZenveVia.Common.Tools.Logging;
using Xunit;

namespace Tools.Tests
{
    public class ProcessAndFileTests : IDisposable
    {
        /// <summary>
        /// One instance per test, so each test works in a folder of its own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid());

        public ProcessAndFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void AnExeRunsWithItsOutputReadAndOneOverItsTimeoutIsStopped()
        {
            var runner = new ExeRunner();

            // Uses /bin/sh and /bin/sleep, so the test needs a Unix-like host.
            var done = runner.Run("/bin/sh", new[] { "-c", "echo first; echo second" }, TimeSpan.FromSeconds(10));
            // A 30 s sleep against a 500 ms timeout must be stopped and reported as failure.
            var stopped = runner.Run("/bin/sleep", new[] { "30" }, TimeSpan.FromMilliseconds(500));

            Assert.True(done.IsSuccess);
            Assert.Equal(new[] { "first", "second" }, done.Value.Select(l => l.Text));
            Assert.True(stopped.IsFailure);
        }

        [Fact]
        public void ProcessExecuterReturnsTheOutputOrGivesUpAtTheTimeout()
        {
            var executer = new ProcessExecuter(new SimpleCustomLogger(Path.Combine(folder, "executer.log")));

            Assert.True(executer.ExecuteHiddenApp(TimeSpan.FromSeconds(10), "/bin/echo", "hello", folder, out var output));
            Assert.Equal("hello", output.Trim());
            Assert.False(executer.ExecuteHiddenApp(TimeSpan.FromMilliseconds(300), "/bin/sleep", "30", folder, out var none));
            // After a timeout the output is the empty string, not null.
            Assert.Equal(string.Empty, none);
            // A program that does not exist makes the Safe variant return false instead of
            // throwing.
            Assert.False(executer.SafeExecuteHiddenApp(TimeSpan.FromSeconds(1), "/no/such/program", "", folder, out _));
        }

        [Fact]
        public void FilesAreCopiedDeletedAndReadWhileOpen()
        {
            var source = Path.Combine(folder, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "content");
            // The source file is read-only. DeleteFileSafe further down must still remove it.
            File.SetAttributes(Path.Combine(source, "sub", "a.txt"), FileAttributes.ReadOnly);

            FileUtils.CopyDirectory(source, Path.Combine(folder, "copy"), true);
            var copied = Path.Combine(folder, "copy", "sub", "a.txt");
            // Held open with ReadWrite sharing. ReadAllText must read the file while this handle
            // stays open.
            using (new FileStream(copied, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                Assert.Equal("content", FileUtils.ReadAllText(copied));
            }

            Assert.Equal(Path.Combine("sub", "a.txt"), FileUtils.GetRelativePath(source, Path.Combine(source, "sub", "a.txt")));
            Assert.True(FileUtils.FileIsInSubdirectory(Path.Combine(source, "sub", "a.txt"), source));
            // b.txt does not exist, so the check goes by path alone.
            Assert.True(FileUtils.FileIsInSubdirectory(Path.Combine(source, "b.txt"), source));
            // The copy is a sibling folder of source, not below it.
            Assert.False(FileUtils.FileIsInSubdirectory(copied, source));

            Assert.True(FileUtils.DeleteFileSafe(Path.Combine(source, "sub", "a.txt"), out _));
            FileUtils.DeleteDirectory(source);
            Assert.False(Directory.Exists(source));
        }

        [Fact]
        public void TheProcessesHoldingAFileAreFound()
        {
            var path = Path.Combine(folder, "held");
            using (new FileStream(path, FileMode.Create))
            {
                var holders = FileLockerUtil.WhoIsLockingSafe(path, out var error);

                Assert.Null(error);
                Assert.Contains(holders, p => p.Id == System.Diagnostics.Process.GetCurrentProcess().Id);
            }
            // Once the stream is disposed, no process holds the file.
            Assert.Empty(FileLockerUtil.WhoIsLockingSafe(path, out _));
        }

        [Fact]
        public void AHeartbeatIsWrittenAndReadBack()
        {
            var watchdog = new WatchdogName("test-" + Guid.NewGuid());
            // One second of slack, so a beat time stored at coarser precision still falls in the
            // range.
            var before = DateTime.Now.AddSeconds(-1);

            Assert.True(WatchdogFileUtils.WriteBeat("ToolsTests", watchdog).IsSuccess);
            var beat = WatchdogFileUtils.GetLastBeatFromFileWatchdog("ToolsTests", watchdog);

            Assert.True(beat.IsSuccess);
            Assert.InRange(beat.Value, before, DateTime.Now);
            // An unknown watchdog name gives a failure result, not an exception.
            Assert.True(WatchdogFileUtils.GetLastBeatFromFileWatchdog("ToolsTests", new WatchdogName("missing-" + Guid.NewGuid())).IsFailure);
        }

        [Fact]
        public void PathsAreBuiltFromTheLibrarysFolderAndTheProductNeedsAProgram()
        {
            // ToAppVersionPath resolves against the library's own folder, ToAppPath against its
            // parent.
            var libraryFolder = Path.GetDirectoryName(typeof(PathUtils).Assembly.Location);

            Assert.Equal(Path.Combine(libraryFolder, "x"), "x".ToAppVersionPath());
            Assert.Equal(Path.Combine(Path.GetDirectoryName(libraryFolder), "x"), "x".ToAppPath());
            // The test host has no entry assembly to name the product after.
            Assert.Throws<InvalidOperationException>(() => ProductNameProvider.Instanse.Name);
        }
    }
}
