using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace BrimeLor
{
    /// <summary>
    /// Runs the native library's calls on one worker thread. The worker initialises the library,
    /// then runs queued calls by name until the link is stopped or a call throws.
    /// </summary>
    public abstract class ToolsDLLBase
    {
        static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

        protected ILogger _log;
        protected IAutoProcessor _con;
        protected DataCallback _dataproc;

        DLLFuncConcurrentQueue _queue;
        Thread _thread;
        ManualResetEvent _initanswered;
        bool _isinit;
        bool _isrunning;
        DLLFunc _lasterror;

        protected ToolsDLLBase()
        {
            // Kept in a field so the delegate handed to the library stays referenced.
            _dataproc = DataOverflow;
            _queue = new DLLFuncConcurrentQueue();
        }

        /// <summary>
        /// Collects the static methods of ToolsDLL that carry AttributesDescription, by name.
        /// </summary>
        public static void FillMethods()
        {
            foreach (var mi in typeof(ToolsDLL).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (mi.GetCustomAttributes(typeof(AttributesDescriptionAttribute), false).Length != 0)
                    _methods[mi.Name] = mi;
            }
        }

        public bool IsRunning { get { return _isrunning; } }

        public DLLFunc LastErrorDLLFunc { get { return _lasterror; } }

        protected abstract bool InitDLL();
        protected abstract void FinitDLL();
        protected abstract void StopProcessDLL();
        protected abstract void PowerOffDLL();
        protected abstract string GetStdOutPipeName();

        private void DataOverflow(int sensorid)
        {
            if (_log != null)
                _log.WriteLine(string.Format("Sensor #{0} data buffer overflow", sensorid));
        }

        /// <summary>
        /// Returns once the worker's Init has answered; IsRunning tells whether it succeeded.
        /// </summary>
        protected void StartThread()
        {
            if (_isrunning)
                return;
            // A worker that ended on an error is joined and released first.
            StopThread();

            // A queue whose wait was cancelled cannot wait again, so every start gets a new one.
            _queue = new DLLFuncConcurrentQueue();
            _lasterror = null;
            _initanswered = new ManualResetEvent(false);
            _thread = new Thread(Worker) { IsBackground = true, Name = "ToolsDLL" };
            _thread.Start();
            _initanswered.WaitOne();
        }

        /// <summary>
        /// Cancels pending calls, ends the worker and releases the library. Harmless when the
        /// link is not running.
        /// </summary>
        protected void StopThread()
        {
            if (_thread == null)
                return;

            _queue.LockEnqueue();
            _queue.CancelWait();
            _thread.Join();
            _thread = null;
            _isrunning = false;

            if (_isinit)
            {
                StopProcessDLL();
                FinitDLL();
                _isinit = false;
            }
        }

        private void Worker()
        {
            try
            {
                _isinit = InitDLL();
            }
            catch (Exception e)
            {
                _isinit = false;
                if (_log != null)
                    _log.WriteLine("DLL init error: " + e.Message);
            }

            if (_isinit)
            {
                _queue.UnlockEnqueue();
                _isrunning = true;
            }
            _initanswered.Set();
            if (!_isinit)
                return;

            while (_queue.WaitNotEmpty())
            {
                DLLFunc f = _queue.Dequeue();
                if (f != null && !Execute(f))
                    break;
            }
        }

        /// <summary>
        /// False when the call threw, which stops the worker.
        /// </summary>
        private bool Execute(DLLFunc f)
        {
            MethodInfo mi;
            if (!f.IsEnabled)
            {
                f.Error("Function '" + f.Name + "' is not enabled");
                return true;
            }
            if (!_methods.TryGetValue(f.Name, out mi))
            {
                f.Error("Unknown function '" + f.Name + "'");
                return true;
            }
            try
            {
                f.Status = DLLFunc.FncStatus.Running;
                f.Done(mi.Invoke(null, f.Args));
                return true;
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                // The link is down before the caller sees the failure; later calls are cancelled.
                _lasterror = f;
                _isrunning = false;
                _queue.LockEnqueue();
                if (_log != null)
                    _log.WriteLine("DLL error in '" + f.Name + "': " + e.Message);
                f.Error(e.Message);
                return false;
            }
        }

        public void Run(DLLFunc f)
        {
            _queue.Enqueue(f);
        }

        public DLLFunc Run(string name, params object[] args)
        {
            DLLFunc f = new DLLFunc(name, args);
            f.IsEnabled = true;
            Run(f);
            return f;
        }
    }
}
