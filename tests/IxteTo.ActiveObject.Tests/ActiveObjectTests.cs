using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using IxteTo.ActiveObject;
using Xunit;

public class ActiveObjectTests
{
    [Fact]
    public void OnThread_RunsItemsInOrderOnItsOwnThread()
    {
        // true starts the worker at once; with false, Start must be called first.
        using (ActiveObject ao = new ActiveObjectOnThread(true))
        {
            var order = new List<int>();
            int worker = 0;
            for (int i = 0; i < 50; i++)
            {
                int n = i;
                ao.DoAsync(() => { order.Add(n); worker = Thread.CurrentThread.ManagedThreadId; });
            }
            // An empty synchronous item acts as a barrier: the queue runs in order, so all 50
            // earlier items have run by the time it returns.
            ao.DoSync(() => { });
            Assert.Equal(50, order.Count);
            for (int i = 0; i < 50; i++)
                Assert.Equal(i, order[i]);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, worker);

            // DoSync rethrows an item's failure wrapped in ActiveObjectException, with the
            // original as InnerException.
            var error = Assert.Throws<ActiveObjectException>(() => ao.DoSync(() => { throw new InvalidOperationException("boom"); }));
            Assert.Equal("boom", error.InnerException.Message);
            ao.DoAsync(() => { throw new Exception("ignored"); });   // a failing item does not stop the queue
            bool ran = false;
            ao.DoSync(() => ran = true);
            Assert.True(ran);
        }
    }

    [Fact]
    public void OnThread_StartStopAndTimeout()
    {
        var ao = new ActiveObjectOnThread(false);
        Assert.False(ao.IsActive);
        Assert.Throws<InvalidOperationException>(() => ao.DoAsync(() => { }));
        ao.Start();
        var gate = new ManualResetEvent(false);
        int done = 0;
        ao.DoAsync(() => gate.WaitOne());
        ao.DoAsync(() => Interlocked.Increment(ref done));
        // The first item holds the worker on the gate, so a 50 ms wait returns false instead of
        // blocking.
        Assert.False(ao.DoSync(() => { }, 50));      // busy: the wait times out
        gate.Set();
        ao.Stop(true);                                // queued items finish first
        Assert.Equal(1, done);
        ao.Start();                                   // can run again (feeds re-advise)
        ao.DoSync(() => done++);
        Assert.Equal(2, done);
        ao.Dispose();
        Assert.False(ao.IsActive);
    }

    [Fact]
    public void OnWindowMessages_RunsItemsOnTheWindowThread()
    {
        using (var window = new Form())
        using (var ao = new ActiveObjectOnWindowMessages(true, window.Handle))
        {
            int uiThread = Thread.CurrentThread.ManagedThreadId;
            int ranOn = 0;
            var other = new Thread(() => ao.DoSync(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            other.Start();
            // DoSync on the other thread waits for this thread's message loop; without pumping
            // here it would never return.
            while (other.IsAlive)
            {
                Application.DoEvents();          // the window thread's message loop
                Thread.Sleep(5);
            }
            Assert.Equal(uiThread, ranOn);

            bool async = false;
            ao.DoAsync(() => async = true);
            Assert.False(async);                 // posted, runs with the next messages
            Application.DoEvents();
            Assert.True(async);
        }
    }
}
