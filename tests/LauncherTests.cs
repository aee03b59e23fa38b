/*
 * Runs LannolorEngineSimpleLauncher against engine.sh in a fresh test installation and checks,
 * through the two callbacks, when runs start and end and what log and progress lines they report.
 * xUnit builds a new instance for every test, so each test gets its own folder, launcher, lists
 * and events. Tests that start the engine with -wait keep it running while the launcher is
 * restarted, reprioritised or stopped, and they end it before returning. FileMonitor, which
 * returns only what a file gained since the last read, is checked on its own.
 */
namespace LANNOLOR.Mesh.EditingModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Xunit;
    using EngineStatusType = LannolorEngineSimpleLauncher.EngineStatusType;
    using EngineRTInfoType = LannolorEngineSimpleLauncher.EngineRTInfoType;

    public class LauncherTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly string _root = TestFolders.CreateInstallation();
        private readonly LannolorEngineSimpleLauncher _launcher;
        private readonly List<string> _log = new List<string>();
        private readonly List<string> _progress = new List<string>();
        private readonly ManualResetEventSlim _started = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _ended = new ManualResetEventSlim();

        public LauncherTests()
        {
            string setup = Path.Combine(_root, "run.input");
            File.WriteAllText(setup, "");
            _launcher = new LannolorEngineSimpleLauncher(setup, "engine.sh") { UpdateFrequencyMilliSeconds = 50 };
            // Any status other than SimStart counts as the end of a run.
            _launcher.EngineStatusCB += type => (type == EngineStatusType.SimStart ? _started : _ended).Set();
            // Empty lines are dropped, since a read that ends on a newline yields a trailing empty
            // string, as the FileMonitor test shows.
            _launcher.EngineRTInfoCB += (type, lines) => (type == EngineRTInfoType.LogUpdate ? _log : _progress).AddRange(lines.Where(l => l.Length > 0));
        }

        private void StartWaitingEngine()
        {
            _launcher.ExtraArguments.Add("-wait");
            _launcher.Start();
            Assert.True(_started.Wait(Timeout));
        }

        [Fact]
        public void StartRaisesStartThenLogAndProgressLinesThenEnd()
        {
            string setup = _launcher.SetupFilePath;
            // With a setup file that does not exist, Start raises no SimStart within a second.
            _launcher.SetupFilePath = Path.Combine(_root, "missing.input");
            _launcher.Start();
            Assert.False(_started.Wait(TimeSpan.FromSeconds(1)));

            _launcher.SetupFilePath = setup;
            _launcher.ExtraArguments.Add("-x");
            _launcher.Start();

            Assert.True(_started.Wait(Timeout));
            Assert.True(_ended.Wait(Timeout));
            // Extra arguments come before the setup file's name, which is passed without its
            // folder.
            Assert.Equal(new[] { "args: -x run.input", "done" }, _log);
            Assert.Equal(new[] { "50" }, _progress);
            Assert.False(_launcher.IsEngineRunning);
            Assert.True(_launcher.IsEngineExit);
        }

        [Fact]
        public void StartRunsToTheEndWithOnlyTheStatusHandler()
        {
            // A second launcher with no RT-info handler still reaches the end, so that handler is
            // optional.
            var launcher = new LannolorEngineSimpleLauncher(_launcher.SetupFilePath, "engine.sh");
            launcher.EngineStatusCB += type => (type == EngineStatusType.SimStart ? _started : _ended).Set();
            launcher.Start();

            Assert.True(_ended.Wait(Timeout));
        }

        [Fact]
        public void StartAgainKillsTheFollowedEngineAndFollowsTheNewOne()
        {
            StartWaitingEngine();
            int first = _launcher.ProcessId;
            // Reset so the wait below sees the second engine's start, not the first.
            _started.Reset();

            _launcher.Start();

            Assert.True(_ended.Wait(Timeout));
            Assert.True(_started.Wait(Timeout));
            Assert.NotEqual(first, _launcher.ProcessId);
            Assert.True(_launcher.IsEngineRunning);
            // Reset so the next wait sees the end caused by End, not the earlier one.
            _ended.Reset();
            _launcher.End(true);
            Assert.True(_ended.Wait(Timeout));
        }

        [Fact]
        public void StartWithProcessIdFollowsTheRunningEngineToItsEnd()
        {
            // Started outside the launcher with the same arguments and folder it would use, then
            // handed over by process id.
            var engine = Process.Start(new ProcessStartInfo(Path.Combine(_root, "bin", "engine.sh"), "-wait run.input") { UseShellExecute = false, WorkingDirectory = _root });
            _launcher.ProcessId = engine.Id;
            _launcher.Start();
            Assert.True(_started.Wait(Timeout));

            _launcher.End(true);

            Assert.True(_ended.Wait(Timeout));
            Assert.True(engine.HasExited);
            Assert.Contains("done", _log);
            // ProcessId returns to -1 some time after the end, so the test spins instead of
            // reading it once.
            Assert.True(SpinWait.SpinUntil(() => _launcher.ProcessId == -1, Timeout));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EndLetsTheEngineEndItselfOrKillsIt(bool softEnd)
        {
            StartWaitingEngine();
            Assert.True(_launcher.IsEngineRunning);
            Assert.False(_launcher.IsEngineExit);

            _launcher.End(softEnd);

            Assert.True(_ended.Wait(Timeout));
            // A soft end lets the engine write its closing "done" line; a hard end kills it first.
            Assert.Equal(softEnd, _log.Contains("done"));
        }

        [Fact]
        public void PrcPriorityReadsAndSetsTheEnginePriorityClass()
        {
            // Priority 3 is reported both before and after the engine starts.
            Assert.Equal(3, _launcher.PrcPriority);
            StartWaitingEngine();
            Assert.Equal(3, _launcher.PrcPriority);

            _launcher.PrcPriority = 2;

            Assert.Equal(2, _launcher.PrcPriority);
            // Setting 2 puts the engine process in BelowNormal.
            Assert.Equal(ProcessPriorityClass.BelowNormal, Process.GetProcessById(_launcher.ProcessId).PriorityClass);
            _launcher.End(false);
        }

        [Fact]
        public void StopMonitorEndsTheEventsWhileTheEngineGoesOn()
        {
            StartWaitingEngine();

            _launcher.StopMonitor();

            Assert.True(_launcher.IsEngineRunning);
            _launcher.End(true);
            // IsEngineExit still turns true after StopMonitor, but no end status is raised.
            Assert.True(SpinWait.SpinUntil(() => _launcher.IsEngineExit, Timeout));
            Assert.False(_ended.Wait(TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void FileMonitorReturnsOnlyWhatWasAppendedSinceTheLastRead()
        {
            string path = Path.Combine(_root, "grows.log");
            var monitor = new FileMonitor(path);
            Assert.Empty(monitor.ReadFile());

            File.AppendAllText(path, "one\n");
            // The trailing empty entry comes from the final newline.
            Assert.Equal(new[] { "one", "" }, monitor.ReadFile());
            File.AppendAllText(path, "two\nthree\n");
            Assert.Equal(new[] { "two", "three", "" }, monitor.ReadFile());
            Assert.Empty(monitor.ReadFile());

            monitor.CloseFile();
            // After CloseFile any further read throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => monitor.ReadFile());
        }
    }
}
