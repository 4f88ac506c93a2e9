/*
 * Drives the shared WorkItemController through start, pause, resume and stop with one work item
 * that counts its runs, checking the count after each phase. The collection attribute groups this
 * test with others that use the same singleton. Each phase waits up to ten seconds on CompletedRun
 * before reading the count.
 */
using System;
using System.Threading;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Models;
using VALRITO.Libraries.Service.WorkItems;
using VALRITO.Libraries.Service.WorkItems.Base;
using Xunit;

namespace Backend.Tests.Service
{
    [Collection(WorkItemControllerCollection.Name)]
    public class WorkItemControllerTests
    {
        private class CountingWorkItem : WorkItem
        {
            public int Runs;

            public CountingWorkItem(ref IServiceSettings settings) : base(600000, "test", ref settings)
            {
                WorkItemName = "Counting";
            }

            protected override void Run()
            {
                // Interlocked is used because Run executes away from the test thread that reads
                // Runs.
                Interlocked.Increment(ref Runs);
            }
        }

        [Fact]
        public void WorkItemIsStartedPausedResumedAndStopped()
        {
            IServiceSettings settings = new ServiceSettings { ServiceName = "WorkItemTest" };
            var controller = WorkItemController.Instance;
            var item = new CountingWorkItem(ref settings);
            var wait = TimeSpan.FromSeconds(10);

            controller.AddWorkItem(item, true);
            controller.StartAll();
            Assert.True(item.CompletedRun.WaitOne(wait));
            Assert.Equal(1, item.Runs);

            controller.PauseAll();
            Assert.Equal(WorkItemState.Suspended, item.State);
            // While suspended, RunNow still signals CompletedRun but the count stays at 1, so Run
            // was skipped.
            item.RunNow();
            Assert.True(item.CompletedRun.WaitOne(wait));
            Assert.Equal(1, item.Runs);

            controller.ResumeAll();
            item.RunNow();
            Assert.True(item.CompletedRun.WaitOne(wait));
            Assert.Equal(2, item.Runs);

            controller.StopAll();
            Assert.True(item.IsStopped);
            // StopAll must also empty the controller, so the singleton keeps no item for later
            // tests.
            Assert.Equal(0, controller.CountWorkItems());
        }
    }
}
