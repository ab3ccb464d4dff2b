/*
 * Checks the enqueue lock of DLLFuncConcurrentQueue. A new queue refuses calls until UnlockEnqueue
 * is called, and a refused or pending call ends with an error message instead of staying queued:
 * Clear marks pending calls "Skip" and LockEnqueue marks them "Cancel".
 */
using Xunit;

namespace BrimeLor.Tests
{
    public class DLLQueueTests
    {
        [Fact]
        public void LockedQueueCancels()
        {
            var q = new DLLFuncConcurrentQueue();
            var f = new DLLFunc("Get", new object[] { 1 });
            q.Enqueue(f);
            Assert.True(f.IsError);
            Assert.Equal("Cancel", f.ErrorMessage);
            // Finished is signalled at once, so a caller waiting on a refused call returns without
            // blocking.
            Assert.True(f.Finished.WaitOne(0));
            Assert.Null(q.Dequeue());
        }

        [Fact]
        public void LockEnqueueCancelsPendingAndClearSkips()
        {
            var q = new DLLFuncConcurrentQueue();
            q.UnlockEnqueue();
            var a = new DLLFunc("Get", new object[] { 1 });
            var b = new DLLFunc("Get", new object[] { 1 });
            q.Enqueue(a);
            Assert.Equal(DLLFunc.FncStatus.Waiting, a.Status);
            q.Clear();
            Assert.Equal("Skip", a.ErrorMessage);

            q.Enqueue(b);
            q.LockEnqueue();
            Assert.Equal("Cancel", b.ErrorMessage);
            Assert.Null(q.Dequeue());
        }
    }
}
