/*
 * Thread-safe queue that passes DLLFunc calls from producers to a consumer. The consumer blocks in
 * WaitNotEmpty and then calls Dequeue until it gets null. The queue starts locked, so
 * UnlockEnqueue must run before anything is accepted. Calls offered while it is locked, and those
 * pending when LockEnqueue or Clear runs, are failed through Error rather than dropped silently.
 */
using System.Collections.Generic;
using System.Threading;

namespace BrimeLor
{
    class DLLFuncConcurrentQueue
    {
        Queue<DLLFunc> _data;
        ManualResetEvent _notempty;
        ManualResetEvent _cancel;
        WaitHandle[] _wait;
        bool _isenqueuelocked;

        public DLLFuncConcurrentQueue()
        {
            _data = new Queue<DLLFunc>();
            _notempty = new ManualResetEvent(false);
            _cancel = new ManualResetEvent(false);
            // Index 0 is the not-empty event. WaitAny reports the lowest signaled index, so queued
            // work wins over a pending cancel.
            _wait = new WaitHandle[2] { _notempty, _cancel };
            _isenqueuelocked = true;
        }

        public void Enqueue(DLLFunc f)
        {
            lock (this)
            {
                if (_isenqueuelocked)
                {
                    f.Error("Cancel");
                    return;
                }

                _data.Enqueue(f);

                f.Status = DLLFunc.FncStatus.Waiting;

                _notempty.Set();
            }
        }

        public DLLFunc Dequeue()
        {
            DLLFunc f;

            lock (this)
            {
                if (_data.Count == 0)
                {
                    // Resetting when the queue runs empty makes WaitNotEmpty block again.
                    _notempty.Reset();
                    return null;
                }

                f = _data.Dequeue();

                if (_data.Count == 0)
                {
                    _notempty.Reset();
                }
            }

            return f;
        }

        public void Clear()
        {
            lock (this)
            {
                while (_data.Count != 0)
                {
                    // Cleared items are failed with "Skip", unlike the "Cancel" used while
                    // enqueueing is locked.
                    _data.Dequeue().Error("Skip");
                }

                _notempty.Reset();
            }
        }

        /// <summary>
        /// True when work is queued, false once CancelWait has signaled.
        /// </summary>
        public bool WaitNotEmpty()
        {
            return (WaitHandle.WaitAny(_wait) == 0);
        }

        public void CancelWait()
        {
            _cancel.Set();
        }

        public void UnlockEnqueue()
        {
            lock (this)
            {
                _isenqueuelocked = false;
            }
        }

        public void LockEnqueue()
        {
            lock (this)
            {
                _isenqueuelocked = true;
                foreach (DLLFunc f in _data)
                {
                    f.Error("Cancel");
                }
                _data.Clear();
            }
        }
    }
}
