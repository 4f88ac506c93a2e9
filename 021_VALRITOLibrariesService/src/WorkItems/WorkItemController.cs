/*
 * Process-wide singleton registry of work items and their threads, with bulk start, pause, resume
 * and stop. AddWorkItem creates an unstarted thread for each item and grows the shared PauseEvent
 * and StopEvent countdowns by one; StartAll then starts the threads and fires queued immediate
 * runs. The pause methods ask items to suspend and block until the loop threads signal PauseEvent,
 * calling Pause again while they wait so a timeout can force-cancel overrunning runs. StopAll
 * raises Stopping, to which every WorkItem subscribes in its constructor, then joins the threads
 * and aborts them if needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using VALRITO.Libraries.Service.WorkItems.Base;

namespace VALRITO.Libraries.Service.WorkItems
{
    public sealed class WorkItemController
    {
        private static readonly WorkItemController instance;
        /// <summary>
        /// Holds one count per added work item; each loop signals it once when it suspends or, if
        /// it never paused, when it stops.
        /// </summary>
        public CountdownEvent PauseEvent;
        private readonly IList<WorkThread> workThreadItems = new List<WorkThread>();
        /// <summary>
        /// Items added with runInstantOnStart; StartAll drains it with RunNow after the threads
        /// have started.
        /// </summary>
        private readonly Queue<WorkThread> startupWorkItems = new Queue<WorkThread>();
        /// <summary>
        /// Signaled once by each loop thread on exit.
        /// </summary>
        public CountdownEvent StopEvent;

        private WorkItemController()
        {
        }

        static WorkItemController()
        {
            instance = new WorkItemController();
        }

        public delegate void StoppingEventHandler(object sender, EventArgs e);
        public event StoppingEventHandler Stopping;
        private void OnStopping(EventArgs e)
        {
            Stopping?.Invoke(this, e);
        }

        /// <summary>
        /// Also true when no items are registered.
        /// </summary>
        public bool IsStopped => workThreadItems.All(wi => wi.WorkItem.IsStopped);

        public static WorkItemController Instance => instance;

        /// <summary>
        /// Stopping makes each subscribed item set StopRequested and wake its thread. Started
        /// threads are then joined for up to 60 s each; All stops at the first join that times out,
        /// and every thread not yet Stopped is then aborted. The registry is emptied either way.
        /// </summary>
        public void StopAll()
        {
            System.Diagnostics.Trace.WriteLine("Firing stop service.");
            OnStopping(EventArgs.Empty);

            if (!workThreadItems.Where(wti => wti.Thread.ThreadState != ThreadState.Unstarted).All(wti => wti.Thread.Join(TimeSpan.FromSeconds(60))))
            {
                workThreadItems.Where(wti => wti.Thread.ThreadState != ThreadState.Stopped).ToList().ForEach(wti => wti.Thread.Abort());
            }
            workThreadItems.Clear();
        }

        public void PauseAllExcept(List<WorkItem> workItems)
        {
            PauseAllExcept(workItems, null);
        }

        /// <summary>
        /// Listed items keep running. Because they never signal PauseEvent, the second loop signals
        /// one count for each of them while counts remain, so the countdown can reach zero from the
        /// others alone. Example: with three items added and one excluded, the count goes from 3 to
        /// 2 here and to 0 as the other two suspend.
        /// </summary>
        public void PauseAllExcept(List<WorkItem> workItems, TimeSpan? cancelTimeout)
        {
            foreach (var workItem in workThreadItems.Where(wti => !workItems.Any(wi => wi == wti.WorkItem)))
            {
                workItem.WorkItem.Pause(cancelTimeout);
            }

            foreach (var workItem in workItems.Where(wi => wi.workItemController.PauseEvent.CurrentCount > 0))
            {
                workItem.workItemController.PauseEvent.Signal();
            }

            bool wasSignaled;
            do
            {
                // Waits in 1 s slices and calls Pause again on items not yet suspended, so the
                // forced-cancel timeout gets checked.
                wasSignaled = PauseEvent.Wait(1000);
                if (!wasSignaled)
                {
                    foreach (var workItem in workThreadItems.Where(wti => wti.WorkItem.State != WorkItemState.Suspended && !workItems.Any(wi => wi == wti.WorkItem)))
                    {
                        workItem.WorkItem.Pause(cancelTimeout);
                    }
                }
            } while (wasSignaled == false);

            // Re-arms the countdown so it is no longer set.
            PauseEvent.Reset();
        }

        public void PauseAllExcept(WorkItem workItem, TimeSpan? cancelTimeout)
        {
            PauseAllExcept(new List<WorkItem>() { workItem }, cancelTimeout);
        }

        public void PauseAllExcept(WorkItem workItem)
        {
            PauseAllExcept(new List<WorkItem>() { workItem });
        }

        /// <summary>
        /// Pauses every item not already suspended. If any is still not suspended, it waits on
        /// PauseEvent in 5 s slices and calls Pause again on the stragglers; the wait also ends
        /// once every item reports Suspended.
        /// </summary>
        public void PauseAll(TimeSpan? cancelTimeout)
        {
            foreach (var workItem in workThreadItems)
            {
                if (workItem.WorkItem.State != WorkItemState.Suspended)
                {
                    workItem.WorkItem.Pause(cancelTimeout);
                }
            }

            if (workThreadItems.Where(w => w.WorkItem.State != WorkItemState.Suspended).Count() > 0)
            {
                bool wasSignaled;
                do
                {
                    wasSignaled = PauseEvent.Wait(5000);
                    if (!wasSignaled)
                    {
                        if (workThreadItems.Where(w => w.WorkItem.State != WorkItemState.Suspended).Count() == 0)
                            wasSignaled = true;

                        foreach (var workItem in workThreadItems.Where(w => w.WorkItem.State != WorkItemState.Suspended))
                        {
                            workItem.WorkItem.Pause(cancelTimeout);
                        }
                    }
                } while (wasSignaled == false);
            }

            PauseEvent.Reset();
        }

        public void PauseAll()
        {
            PauseAll(null);
        }

        /// <summary>
        /// First throws if the item was never added; a thread that has already started is left
        /// alone, so repeat calls do nothing.
        /// </summary>
        internal void Start(WorkItem workItem)
        {
            var workThread = workThreadItems.Where(wti => wti.WorkItem == workItem).First();
            if (workThread.Thread.ThreadState == ThreadState.Unstarted)
            {
                workThread.Thread.Start();
            }
        }

        /// <summary>
        /// Calls Resume on every item not listed, whatever its current state.
        /// </summary>
        public void ResumeAllExcept(List<WorkItem> workItems)
        {
            foreach (var workThreadItem in workThreadItems.Where(wti => !workItems.Any(wi => wi == wti.WorkItem)))
            {
                workThreadItem.WorkItem.Resume();
            }
        }

        public void ResumeAllExcept(WorkItem workItem)
        {
            ResumeAllExcept(new List<WorkItem>() { workItem });
        }

        /// <summary>
        /// Resumes only items that are suspended or have a pause pending.
        /// </summary>
        public void ResumeAll()
        {
            foreach (var workThreadItem in workThreadItems.Where(w => w.WorkItem.State == WorkItemState.Suspended || w.WorkItem.State == WorkItemState.SuspendRequested))
            {
                workThreadItem.WorkItem.Resume();
            }
        }

        public int CountWorkItems()
        {
            return workThreadItems.Count();
        }

        /// <summary>
        /// The counters grow before the thread exists; the thread is not started here.
        /// </summary>
        public void AddWorkItem(WorkItem workItem, bool runInstantOnStart = false)
        {
            SetUpCounterEvents();

            var thread = new Thread(workItem.ThreadProcess);
            var workThread = new WorkThread(workItem, thread);
            workThreadItems.Add(workThread);

            if (runInstantOnStart)
            {
                startupWorkItems.Enqueue(workThread);
            }
        }

        /// <summary>
        /// Stops the item and drops it from the registry without joining its thread; First throws
        /// if the item is not registered.
        /// </summary>
        public void RemoveWorkItem(WorkItem workItem)
        {
            var currentWorkThreadItem = workThreadItems.Where(wti => wti.WorkItem == workItem).First();
            currentWorkThreadItem.WorkItem.Stop();
            workThreadItems.Remove(currentWorkThreadItem);
        }

        /// <summary>
        /// Signals every item to stop, then empties the registry without waiting for the threads.
        /// </summary>
        public void RemoveAll()
        {
            foreach (var workThreadItem in workThreadItems)
            {
                workThreadItem.WorkItem.Stop();
            }
            workThreadItems.Clear();
        }

        public List<WorkItem> GetWorkItems()
        {
            return workThreadItems.Select(wti => wti.WorkItem).ToList();
        }

        /// <summary>
        /// WorkItem.Start calls back into Start(WorkItem), which finds the thread already started,
        /// and then sets the item Idle. Queued immediate runs fire only after all threads have
        /// started.
        /// </summary>
        public void StartAll()
        {
            foreach (var workThreadItem in workThreadItems)
            {
                if (workThreadItem.Thread.ThreadState == ThreadState.Unstarted)
                {
                    workThreadItem.Thread.Start();
                    workThreadItem.WorkItem.Start();
                }
            }

            while (startupWorkItems.Count > 0)
            {
                var workItem = startupWorkItems.Dequeue();
                workItem.WorkItem.RunNow();
            }
        }

        /// <summary>
        /// The first call creates each countdown with one count. Later calls add one, or Reset the
        /// countdown if it has already reached zero, which brings it back to its initial single
        /// count. Example: three AddWorkItem calls with no pause in between give counts of 3.
        /// </summary>
        private void SetUpCounterEvents()
        {
            if (PauseEvent == null)
            {
                PauseEvent = new CountdownEvent(1);
            }
            else
            {
                if (PauseEvent.IsSet)
                {
                    PauseEvent.Reset();
                }
                else
                {
                    PauseEvent.AddCount();
                }
            }

            if (StopEvent == null)
            {
                StopEvent = new CountdownEvent(1);
            }
            else
            {
                if (StopEvent.IsSet)
                {
                    StopEvent.Reset();
                }
                else
                {
                    StopEvent.AddCount();
                }
            }
        }
    }
}
