using System.Threading;

namespace BrimeLor
{
    /// <summary>
    /// One call of the native library by name, queued for the DLL worker thread. Finished is set
    /// once the call has run or failed.
    /// </summary>
    public class DLLFunc
    {
        public enum FncStatus
        {
            Created,
            Waiting,
            Running,
            Done,
            Failed,
        }

        private string _name;
        private object[] _args;
        private object _result;
        private string _errormessage;
        private ManualResetEvent _finished;

        public DLLFunc(string name, object[] args)
        {
            _name = name;
            _args = args;
            _finished = new ManualResetEvent(false);
            Status = FncStatus.Created;
            IsEnabled = false;
        }

        public string Name { get { return _name; } }
        public object[] Args { get { return _args; } }

        /// <summary>
        /// A call that is not enabled is failed by the worker instead of being run.
        /// </summary>
        public bool IsEnabled { get; set; }
        public FncStatus Status { get; set; }
        public WaitHandle Finished { get { return _finished; } }
        public object Result { get { return _result; } }
        public bool IsError { get { return Status == FncStatus.Failed; } }
        public string ErrorMessage { get { return _errormessage; } }

        public void WaitTillFinished()
        {
            _finished.WaitOne();
        }

        public void Done(object result)
        {
            _result = result;
            Status = FncStatus.Done;
            _finished.Set();
        }

        public void Error(string message)
        {
            _errormessage = message;
            Status = FncStatus.Failed;
            _finished.Set();
        }
    }
}
