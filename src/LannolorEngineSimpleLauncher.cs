/*
 * Runs an external engine process against a setup file and watches it from a background thread.
 * Start creates that thread. The thread either launches the engine from the installation's bin
 * folder or attaches to ProcessId, then raises SimStart. It then polls the .log and ._spi_ files
 * next to the setup file every UpdateFrequencyMilliSeconds and passes their new lines to
 * EngineRTInfoCB until the process exits, after which it raises SimEnd. End stops the process with
 * a ._kill_ marker file or by killing it, and Suspend and Resume freeze and restart all its
 * threads through kernel32. Both events are raised on the monitor thread, not on the caller's
 * thread.
 */
namespace LANNOLOR.Mesh.EditingModule
{
    using LANNOLOR.DHIfl;
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Collections.Generic;
    using System.IO;

    public class LannolorEngineSimpleLauncher
    {
        public delegate void EngineRTInfoCBDelegate(EngineRTInfoType type, string[] sa);
        /// <summary>
        /// Handlers receive an empty array on polls where nothing new was written.
        /// </summary>
        public event EngineRTInfoCBDelegate EngineRTInfoCB;
        public delegate void EngineStatusCBDelegate(EngineStatusType type);
        public event EngineStatusCBDelegate EngineStatusCB;
        public enum EngineRTInfoType
        {
            LogUpdate = 0,
            ProgreUpdate = 1
        }

        public enum EngineStatusType
        {
            SimStart = 0,
            SimEnd = 1
        }

        /// <summary>
        /// Assigned on the monitor thread and read by the properties and control methods.
        /// </summary>
        private Process _engineProcess;
        private Thread _engineControlThread;


        public string SetupFilePath { get; set; }

        public string Engine { get; set; }

        /// <summary>
        /// -1 means launch a new engine; any other value makes the monitor attach to that running
        /// process. It holds the live process id during a run and goes back to -1 afterwards.
        /// </summary>
        public int ProcessId { get; set; }


        public int UpdateFrequencyMilliSeconds { get; set; }

        /// <summary>
        /// This flag is kept by Suspend and Resume and is never checked against the real thread
        /// state.
        /// </summary>
        public bool IsEngineSuspend { get; set; }

        public List<string> ExtraArguments { get; private set; }

        /// <summary>
        /// Maps priority classes to 1 (Idle) through 6 (RealTime). The getter returns 3 when there
        /// is no process and 1 for an unlisted class. The setter ignores values outside 1–6, and
        /// also does nothing when there is no process.
        /// </summary>
        public int PrcPriority
        {
            get
            {
                if (_engineProcess != null)
                {
                    switch (_engineProcess.PriorityClass)
                    {
                        case ProcessPriorityClass.Idle:
                            return 1;
                        case ProcessPriorityClass.BelowNormal:
                            return 2;
                        case ProcessPriorityClass.Normal:
                            return 3;
                        case ProcessPriorityClass.AboveNormal:
                            return 4;
                        case ProcessPriorityClass.High:
                            return 5;
                        case ProcessPriorityClass.RealTime:
                            return 6;
                        default:
                            return 1;
                    }
                }
                return 3;
            }
            set
            {
                if (_engineProcess != null)
                {
                    switch (value)
                    {
                        case 1:
                            _engineProcess.PriorityClass = ProcessPriorityClass.Idle;
                            return;
                        case 2:
                            _engineProcess.PriorityClass = ProcessPriorityClass.BelowNormal;
                            return;
                        case 3:
                            _engineProcess.PriorityClass = ProcessPriorityClass.Normal;
                            return;
                        case 4:
                            _engineProcess.PriorityClass = ProcessPriorityClass.AboveNormal;
                            return;
                        case 5:
                            _engineProcess.PriorityClass = ProcessPriorityClass.High;
                            return;
                        case 6:
                            _engineProcess.PriorityClass = ProcessPriorityClass.RealTime;
                            return;
                        default:
                            return;
                    }
                }
            }
        }

        public bool IsEngineRunning
        {
            get
            {
                // Reports false while flagged as suspended, even though the process is still
                // alive.
                if ((_engineProcess == null) || (_engineProcess.HasExited))
                {
                    return false;
                }
                return !IsEngineSuspend;
            }
        }

        public bool IsEngineExit
        {
            get
            {
                // Counts as exited before any process has been started.
                if (_engineProcess == null)
                {
                    return true;
                }
                return _engineProcess.HasExited;
            }
        }

        public LannolorEngineSimpleLauncher(string setupfile, string engine)
        {
            SetupFilePath = setupfile;
            Engine = engine;
            ProcessId = -1;
            // The poll interval defaults to 300 ms.
            UpdateFrequencyMilliSeconds = 300;
            _engineProcess = null;
            _engineControlThread = null;
            IsEngineSuspend = false;
            ExtraArguments = new List<string>();
        }

        public void Start()
        {
            // Without an existing setup file, Start does nothing and no event is raised.
            if (File.Exists(SetupFilePath))
            {
                // A previous engine is killed outright, not soft-ended, and its monitor thread
                // raises SimEnd and ends before a new monitor thread starts.
                if (_engineProcess != null)
                {
                    End(false);
                    // When Start is called from the monitor thread itself, for example from an
                    // event handler, the join is skipped so the thread does not wait on itself
                    // forever.
                    if (_engineControlThread != Thread.CurrentThread)
                        _engineControlThread.Join();
                    _engineProcess.Close();
                }
                _engineControlThread = new Thread(EngineRunning);
                _engineControlThread.Start();
            }
        }

        /// <summary>
        /// Stops only the monitoring thread; the engine process keeps running. EngineRunning
        /// catches the ThreadAbortException that Abort raises.
        /// </summary>
        public void StopMonitor()
        {
            if (_engineControlThread != null && _engineControlThread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                _engineControlThread.Abort();
                _engineControlThread.Join();
            }
        }

        public void End(bool bSoftEnd)
        {
            if ((_engineProcess != null) && (!_engineProcess.HasExited))
            {
                if (bSoftEnd)
                {
                    // A soft end only creates an empty ._kill_ file next to the setup file and
                    // returns without waiting. The monitor deletes that file again after the
                    // process exits.
                    FileStream fs = new FileStream(Path.ChangeExtension(SetupFilePath, "._kill_"), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    fs.Close();
                }
                else
                {
                    // The monitor still sees the exit after a kill and raises SimEnd.
                    _engineProcess.Kill();
                }
            }
        }

        public void Suspend()
        {
            // With no live process, or when already flagged as suspended, the flag is cleared and
            // no thread is touched.
            if ((_engineProcess == null) || (_engineProcess.HasExited) || (IsEngineSuspend))
            {
                IsEngineSuspend = false;
                return;
            }
            IsEngineSuspend = true;
            // Each thread of the process is suspended on its own, and threads that cannot be
            // opened are skipped.
            foreach (ProcessThread pT in _engineProcess.Threads)
            {
                IntPtr pOpenThread = OpenThread(ThreadAccess.SUSPEND_RESUME, false, (uint)pT.Id);

                if (pOpenThread == IntPtr.Zero)
                {
                    continue;
                }

                // SuspendThread returns -1 on failure. That clears the flag even when other
                // threads were suspended.
                if (SuspendThread(pOpenThread) < 0)
                    IsEngineSuspend = false;
                CloseHandle(pOpenThread);
            }
        }

        public void Resume()
        {
            // After the two checks before it, IsEngineRunning is true only when the flag is clear.
            // So the threads are resumed only after Suspend has set the flag.
            if ((_engineProcess == null) || (_engineProcess.HasExited) || (IsEngineRunning))
            {
                return;
            }
            IsEngineSuspend = false;
            foreach (ProcessThread pT in _engineProcess.Threads)
            {
                IntPtr pOpenThread = OpenThread(ThreadAccess.SUSPEND_RESUME, false, (uint)pT.Id);

                if (pOpenThread == IntPtr.Zero)
                {
                    continue;
                }

                // ResumeThread returns -1 on failure, which sets the flag again.
                if (ResumeThread(pOpenThread) < 0)
                    IsEngineSuspend = true;
                CloseHandle(pOpenThread);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr OpenThread(ThreadAccess dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        [DllImport("kernel32.dll")]
        private static extern int SuspendThread(IntPtr hThread);

        [DllImport("kernel32.dll")]
        private static extern int ResumeThread(IntPtr hThread);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);
        
        /// <summary>
        /// This is the body of the monitor thread.
        /// </summary>
        private void EngineRunning()
        {
            _engineProcess = null;
            FileMonitor logMonitor = null;
            FileMonitor progressMonitor = null;
            try
            {
                string setup = SetupFilePath;
                // Launch path, used when ProcessId is -1: the engine executable is taken from the
                // bin folder under the installation root.
                if (ProcessId == -1)
                {
                    string engineName = Engine;
                    string engineRoot = LANNOLORConfigFiles.GetInstallationRoot();
                    string engineFolder = Path.Combine(engineRoot, "bin");
                    string enginePath = Path.Combine(engineFolder, engineName);

                    var extraArguments = string.Empty;
                    if (ExtraArguments.Count > 0)
                    {
                        foreach (var s in ExtraArguments)
                        {
                            // Each extra argument is followed by a space.
                            extraArguments += s + " ";
                        }
                    }

                    // For example, ExtraArguments ["-a"] and setup C:\run\MEInterpolation.input
                    // give the arguments -a  "MEInterpolation.input" with working directory
                    // C:\run. Only the file name is passed because the working directory is the
                    // setup file's folder.
                    ProcessStartInfo engineStart = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = enginePath,
                        Arguments = extraArguments + " \"" + Path.GetFileName(setup) + "\"",
                        WorkingDirectory = Directory.GetParent(setup).FullName
                    };

                    // Leftover log, progress and kill files from an earlier run are removed first.
                    // Otherwise the monitors would read stale text and an old ._kill_ file would
                    // still be present for the new run. File.Delete does not throw for a missing
                    // file.
                    File.Delete(Path.ChangeExtension(setup, ".log"));
                    File.Delete(Path.ChangeExtension(setup, "._spi_"));
                    File.Delete(Path.ChangeExtension(setup, "._kill_"));

                    _engineProcess = Process.Start(engineStart);
                }
                else
                {
                    // Attach path: no files are cleaned up and no process is launched.
                    _engineProcess = Process.GetProcessById(ProcessId);
                }

                // Process.Start can return null, and in that case no events are raised.
                if (_engineProcess == null)
                {
                    return;
                }

                // Published so callers can see the live id during the run.
                ProcessId = _engineProcess.Id;
                EngineStatusCB?.Invoke(EngineStatusType.SimStart);

                // The monitors open their files lazily, so the log and progress files may appear
                // after the process starts.
                logMonitor = new FileMonitor(Path.ChangeExtension(setup, ".log"));
                progressMonitor = new FileMonitor(Path.ChangeExtension(setup, "._spi_"));
                
                string[] sa;
                // WaitForExit returns true once the process has exited, which ends the loop. Until
                // then, each poll waits up to UpdateFrequencyMilliSeconds.
                do
                {
                    sa = logMonitor.ReadFile();
                    EngineRTInfoCB?.Invoke(EngineRTInfoType.LogUpdate, sa);
                    sa = progressMonitor.ReadFile();
                    EngineRTInfoCB?.Invoke(EngineRTInfoType.ProgreUpdate, sa);
                }
                while (!_engineProcess.WaitForExit(UpdateFrequencyMilliSeconds));

                // One last read picks up anything written between the final poll and the exit.
                sa = logMonitor.ReadFile();
                EngineRTInfoCB?.Invoke(EngineRTInfoType.LogUpdate, sa);
                sa = progressMonitor.ReadFile();
                EngineRTInfoCB?.Invoke(EngineRTInfoType.ProgreUpdate, sa);

                EngineStatusCB?.Invoke(EngineStatusType.SimEnd);
                // Removed after the run, so a soft-end request is not left over for the next run.
                File.Delete(Path.ChangeExtension(setup, "._kill_"));
            }
            catch (Exception e)
            {
              // The ThreadAbortException from StopMonitor is absorbed and anything else is
              // rethrown. throw e starts the exception's stack trace again from this point.
              if (!(e is ThreadAbortException))
                  throw e;
            }
            finally
            {
                // Both monitors exist only if a process was started or attached. ProcessId is
                // reset to -1 only in that case, so the next Start launches a new engine.
                if (logMonitor != null && progressMonitor != null)
                {
                    logMonitor.CloseFile();
                    progressMonitor.CloseFile();
                    ProcessId = -1;
                }
            }

            try
            {
                string setup = SetupFilePath;
                // The progress file is removed after every run, and errors are ignored.
                File.Delete(Path.ChangeExtension(setup, "._spi_"));
            }
            catch { }
        }

        /// <summary>
        /// Win32 thread access rights passed to OpenThread; only SUSPEND_RESUME is used.
        /// </summary>
        [Flags]
        public enum ThreadAccess : int
        {
            TERMINATE = (0x0001),
            SUSPEND_RESUME = (0x0002),
            GET_CONTEXT = (0x0008),
            SET_CONTEXT = (0x0010),
            SET_INFORMATION = (0x0020),
            QUERY_INFORMATION = (0x0040),
            SET_THREAD_TOKEN = (0x0080),
            IMPERSONATE = (0x0100),
            DIRECT_IMPERSONATION = (0x0200),
        }
    }
}
