/*
 * Runs a derived class's Run on a dedicated thread, either on a fixed interval or on demand, and
 * lets other code pause, resume, retime or stop it. Public methods set State and write a command
 * into the auto-reset WorkItemEvent; ThreadProcess then wakes, reads that command and acts on it,
 * so State and EventType together decide what the loop does next. Each run blocks the loop on a
 * task that can be abandoned through a cancellation token. The singleton WorkItemController
 * creates and starts the thread, and the loop signals the controller's PauseEvent and StopEvent so
 * callers can wait for all items.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Loggers;

namespace VALRITO.Libraries.Service.WorkItems.Base
{
    public abstract class WorkItem : Log4NetLogger
    {
        /// <summary>
        /// Wait handle the loop sleeps on; public methods set its EventType and signal it to wake
        /// the loop before the interval ends.
        /// </summary>
        private readonly WorkItemEvent _controller = new WorkItemEvent(false);
        public readonly WorkItemController workItemController = WorkItemController.Instance;
        /// <summary>
        /// Set after every ExecuteRun call, whether or not Run actually executed; being auto-reset,
        /// each set releases one waiter.
        /// </summary>
        public EventWaitHandle CompletedRun = new AutoResetEvent(false);
        /// <summary>
        /// Set once per pause, when the loop first enters its suspended wait.
        /// </summary>
        public EventWaitHandle HasPaused = new AutoResetEvent(false);

        /// <summary>
        /// UTC time of the first Pause call in the current pause attempt; the forced-cancel timeout
        /// counts from here, and a finished run or Resume clears it.
        /// </summary>
        private DateTime? _firstPaused = null;
        /// <summary>
        /// Counts Pause(timeout) calls in the current attempt and is used only to thin out log
        /// messages.
        /// </summary>
        private long _pauseCount = 0;
        /// <summary>
        /// True once the loop has signaled PauseEvent for the current pause, so it signals only
        /// once per pause and gives its count back on resume.
        /// </summary>
        protected bool Signaled = false;
        /// <summary>
        /// Replaced at the start of each run; Pause(timeout) cancels it so the loop stops waiting
        /// on a run that overruns.
        /// </summary>
        private CancellationTokenSource _cancelTokenForRun;

        /// <summary>
        /// Every instance subscribes to the singleton controller's Stopping event, so StopAll
        /// reaches it; its thread is created by the controller's AddWorkItem.
        /// </summary>
        public WorkItem(double interval, string currentUser, ref IServiceSettings settings, string log4NetLoggerName = null)
            : base(ref settings, log4NetLoggerName)
        {
            CurrentUser = currentUser;
            Interval = interval;
            workItemController.Stopping += StopService;
            State = WorkItemState.Unstarted;
        }

        public string CurrentUser { get; protected set; }
        /// <summary>
        /// Milliseconds between runs, as used by TimeSpan.FromMilliseconds in the loop.
        /// </summary>
        public double Interval { get; protected set; }
        public WorkItemState State { get; internal set; }
        protected string WorkItemName { get; set; }

        public bool IsStopped => State == WorkItemState.Stopped;

        public bool IsPausing => State == WorkItemState.SuspendRequested;

        public delegate void StateChangeRequestListener(WorkItemState workItemState);
        public delegate void StateChangedListener(WorkItemState workItemState);

        public event StateChangeRequestListener OnStateChangeRequested;
        public event StateChangedListener OnStateChanged;

        private void SetOnStateChangeRequested(WorkItemState workItemState)
        {
            OnStateChangeRequested?.Invoke(workItemState);
        }

        private void SetOnStateChanged(WorkItemState workItemState)
        {
            OnStateChanged?.Invoke(workItemState);
        }

        /// <summary>
        /// Body of the work item's thread. Each pass picks a wait time, sleeps on _controller, then
        /// dispatches on State and EventType: a timeout while Idle runs on schedule, Run runs on
        /// trigger, Stop exits, UpdateInterval and Resume schedule a shortened wait, and Pause just
        /// re-enters the loop so the suspended branch takes over.
        /// </summary>
        internal void ThreadProcess()
        {
            // Start and end of the current wait, used to shorten the next wait after a resume or
            // an interval change.
            DateTime startRunWatch = DateTime.Now;
            DateTime stopRunWatch = DateTime.Now;
            // When set, the next wait is the rest of the interval instead of a full one.
            bool runSchedulerOnUpdate = false;

            try
            {
                while (State != WorkItemState.StopRequested)
                {
                    TimeSpan waitTime = TimeSpan.FromMilliseconds(Interval);

                    // A -1 ms TimeSpan makes WaitOne wait with no timeout, so a suspended loop
                    // wakes only when signaled.
                    if ((State == WorkItemState.Suspended && !runSchedulerOnUpdate) ||
                        (State == WorkItemState.SuspendRequested && !runSchedulerOnUpdate))
                    {
                        waitTime = TimeSpan.FromMilliseconds(-1);

                        // Signals the controller only on the first suspended pass, so the
                        // countdown drops once per work item per pause.
                        if (!Signaled)
                        {
                            HasPaused.Set();
                            SetOnStateChanged(WorkItemState.Suspended);
                            LogDebug(WorkItemName + " has paused");
                            workItemController.PauseEvent.Signal();
                            Signaled = true;
                            State = WorkItemState.Suspended;
                        }
                    }
                    else
                    {
                        // Example: with Interval 60000 ms, a wait that began at t=0 s and was
                        // interrupted at t=20 s leaves a 40000 ms wait, which keeps the original
                        // schedule.
                        if (runSchedulerOnUpdate)
                        {
                            // Resetting time after clock Update might take more than a second to run
                            waitTime = TimeSpan.FromMilliseconds(Interval).Subtract(stopRunWatch.Subtract(startRunWatch));
                            runSchedulerOnUpdate = false;

                            // If more than a full interval has passed, for example 70000 ms for a
                            // 60000 ms interval, the slot was missed: the wait goes back to a full
                            // interval and RunNow posts a Run event, so the next WaitOne returns
                            // at once and runs.
                            if (waitTime < new TimeSpan(0))
                            {
                                waitTime = TimeSpan.FromMilliseconds(Interval);
                                RunNow(); // Missed first run, running now
                            }

                            LogDebug($"{WorkItemName} timer is now updated after being paused to start next run in {waitTime.TotalMilliseconds} ms ({DateTime.UtcNow.AddMilliseconds(waitTime.TotalMilliseconds).ToString("yyyy-MM-ddTHH:mm:ss.fffK")}), run interval is {Interval} ms");
                        }
                    }

                    // startRunWatch moves only when a full interval is waited, so after a
                    // shortened wait the elapsed time is still measured from the start of the
                    // original cycle.
                    if (waitTime == TimeSpan.FromMilliseconds(Interval))
                    {
                        // Resetting time before Event.WaitOne
                        startRunWatch = DateTime.Now;
                    }

                    // True when woken by a signal, false on timeout.
                    bool exitEvent = _controller.WaitOne(waitTime);
                    stopRunWatch = DateTime.Now;

                    // Stop sets StopRequested before it signals, so this exits whatever event type
                    // is pending.
                    if (State == WorkItemState.StopRequested)
                    {
                        break;
                    }

                    // A scheduled run happens only on a real timeout, with the item Idle and no
                    // pending event.
                    if (!exitEvent && State == WorkItemState.Idle && _controller.EventType == WorkItemEventType.None)
                    {
                        LogDebug(WorkItemName + " run on time");
                        ExecuteRun();
                        continue;
                    }
                    else if (_controller.EventType == WorkItemEventType.Run)
                    {
                        // Cleared before the run, so an event posted while Run executes stays
                        // pending for the next pass.
                        _controller.EventType = WorkItemEventType.None;
                        LogDebug(WorkItemName + " run on trigger");
                        ExecuteRun();
                        continue;
                    }
                    else if (_controller.EventType == WorkItemEventType.Stop)
                    {
                        _controller.EventType = WorkItemEventType.None;

                        break;
                    }
                    else if (_controller.EventType == WorkItemEventType.UpdateInterval)
                    {
                        _controller.EventType = WorkItemEventType.None;

                        // A suspended loop ignores the new interval until it is resumed, and the
                        // resume reschedules anyway.
                        if (State != WorkItemState.Suspended && State != WorkItemState.SuspendRequested)
                        {
                            runSchedulerOnUpdate = true;
                        }
                        continue;
                    }
                    else if (_controller.EventType == WorkItemEventType.Resume)
                    {
                        _controller.EventType = WorkItemEventType.None;

                        // Only a loop that actually signaled the pause gives its count back: Reset
                        // if the countdown already reached zero, otherwise AddCount, so the next
                        // pause waits for this item again.
                        if (Signaled)
                        {
                            LogDebug(WorkItemName + " has resumed");
                            runSchedulerOnUpdate = true;
                            if (workItemController.PauseEvent.IsSet)
                            {
                                workItemController.PauseEvent.Reset();
                            }
                            else
                            {
                                workItemController.PauseEvent.AddCount();
                            }

                        }
                        Signaled = false;
                        continue;
                    }
                    else if (_controller.EventType == WorkItemEventType.Pause)
                    {
                        // State is already SuspendRequested, so the next pass takes the suspended
                        // branch.
                        _controller.EventType = WorkItemEventType.None;
                        continue;
                    }
                }

                return;
            }
            catch (ThreadAbortException ex)
            {
                LogInformation(WorkItemName + " has been terminated!", ex);
                return;
            }
            finally
            {
                // Runs on every exit, including abort. An item that never signaled a pause signals
                // now, so a pause waiter is not left counting a stopped thread; StopEvent is
                // signaled once per thread.
                SetOnStateChanged(WorkItemState.Stopped);
                LogInformation(WorkItemName + " has stopped");

                if (!Signaled)
                {
                    workItemController.PauseEvent.Signal();
                }
                workItemController.StopEvent.Signal();
                State = WorkItemState.Stopped;
            }
        }

        /// <summary>
        /// Work done by the derived class on each run; exceptions it throws are logged by
        /// ExecuteRun's continuation.
        /// </summary>
        protected abstract void Run();

        /// <summary>
        /// Acts only from Idle. Run executes on a separate task while this thread waits for the
        /// logging continuation; cancelling _cancelTokenForRun makes that wait throw
        /// OperationCanceledException, which frees the loop even if Run keeps executing.
        /// </summary>
        private void ExecuteRun()
        {
            try
            {
                if (State == WorkItemState.Idle)
                {
                    State = WorkItemState.Running;
                    _cancelTokenForRun = new CancellationTokenSource();
                    var cancellationToken = _cancelTokenForRun.Token;
                    Task.Factory.StartNew(() => { Run(); }, cancellationToken).ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            LogWarning(WorkItemName + " run exception occurred", t.Exception);
                        }
                    }).Wait(cancellationToken);
                }
            }
            catch (OperationCanceledException e)
            {
                if (_cancelTokenForRun.IsCancellationRequested)
                {
                    LogWarning(WorkItemName + " run was canceled with force");
                }
                else
                {
                    LogWarning(WorkItemName + " run exception occurred", e);
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogWarning(WorkItemName + " run exception occurred", ex);
            }
            finally
            {
                // Returns to Idle only if no Pause or Stop changed the state during the run;
                // CompletedRun is set in every case.
                if (State == WorkItemState.Running)
                {
                    _firstPaused = null;
                    State = WorkItemState.Idle;
                }

                CompletedRun.Set();
                LogDebug(WorkItemName + " has completed run");
            }
        }

        /// <summary>
        /// Starts the thread through the controller, which finds it with First, so the item must
        /// have been added with AddWorkItem first. With runInstantOnStart, a Run event is posted so
        /// the loop runs without waiting a full interval.
        /// </summary>
        public virtual void Start(bool runInstantOnStart = false)
        {
            LogDebug($"{WorkItemName} is scheduled to start. Interval={Interval}");
            workItemController.Start(this);
            if (runInstantOnStart)
            {
                _controller.Run();
            }
            _firstPaused = null;
            State = WorkItemState.Idle;
        }

        /// <summary>
        /// Sets StopRequested before signaling; the loop checks it both at the top and right after
        /// waking.
        /// </summary>
        public virtual void Stop()
        {
            LogDebug(WorkItemName + " is stopping");
            State = WorkItemState.StopRequested;
            SetOnStateChanged(WorkItemState.StopRequested);
            _controller.Stop();
        }

        /// <summary>
        /// Sets Idle before signaling, so the loop leaves the suspended branch and handles Resume
        /// by rescheduling from the elapsed time.
        /// </summary>
        public virtual void Resume()
        {
            LogDebug("Resuming " + WorkItemName);
            _firstPaused = null;
            State = WorkItemState.Idle;
            _controller.Resume();
        }

        /// <summary>
        /// Called repeatedly by the controller while it waits. Once more than timeout has passed
        /// since the first call of this attempt, the in-flight run is cancelled with force;
        /// otherwise only a throttled log line is written. Example: PauseAllExcept calls every 1 s,
        /// so the waiting message appears about every 15 s.
        /// </summary>
        public virtual void Pause(TimeSpan? timeout)
        {
            if (!_firstPaused.HasValue)
            {
                _pauseCount = 0;
                _firstPaused = DateTime.UtcNow;
            }
            if (timeout.HasValue)
            {
                if (DateTime.UtcNow > _firstPaused.Value.Add(timeout.Value))
                {
                    LogDebug($"{WorkItemName} is pausing, thread run about to be canceled with force, after waiting more than {timeout.Value.TotalSeconds} seconds");
                    // Nothing is cancelled if no run has ever started, because the token source is still null.
                    _cancelTokenForRun?.Cancel();
                }
                else
                {
                    if (_pauseCount > 0)
                    {
                        // Logs only every 15th repeat.
                        if (_pauseCount % 15 == 0)
                        {
                            LogDebug("Pausing " + WorkItemName + ", waiting for the thread to complete its run");
                        }
                    }
                    else
                    {
                        LogDebug("Pausing " + WorkItemName);
                    }
                }
            }
            else
            {
                if (_pauseCount > 0)
                {
                    if (_pauseCount % 15 == 0)
                    {
                        LogDebug("Pausing " + WorkItemName + ", waiting for the thread to complete its run");
                    }
                }
                else
                {
                    LogDebug("Pausing " + WorkItemName);
                }
            }
            State = WorkItemState.SuspendRequested;
            SetOnStateChangeRequested(WorkItemState.SuspendRequested);
            _controller.Pause();
            _pauseCount++;
        }

        /// <summary>
        /// Overload without forced cancel; it records the first pause time but leaves _pauseCount
        /// alone.
        /// </summary>
        public virtual void Pause()
        {
            if (!_firstPaused.HasValue)
            {
                _firstPaused = DateTime.UtcNow;
            }

            LogDebug("Pausing " + WorkItemName);
            State = WorkItemState.SuspendRequested;
            SetOnStateChangeRequested(WorkItemState.SuspendRequested);
            _controller.Pause();
        }

        public virtual void RunNow()
        {
            _controller.Run();
        }

        /// <summary>
        /// Does nothing when the interval is unchanged. Before start or after stop only the value
        /// changes; otherwise the loop is told to recompute its wait.
        /// </summary>
        public virtual void UpdateInterval(double interval)
        {
            if (Interval != interval)
            {
                LogInformation(string.Format("{0} update timer interval. From Interval={1} to Interval={2}", WorkItemName, Interval, interval));
                Interval = interval;

                if (State != WorkItemState.Unstarted && State != WorkItemState.Stopped)
                {
                    _controller.UpdateInterval();
                }
            }
        }

        /// <summary>
        /// Handler for the controller's Stopping event; it does the same as Stop but logs at
        /// Information level.
        /// </summary>
        public void StopService(object sender, EventArgs e)
        {
            LogInformation(WorkItemName + " is stopping");
            State = WorkItemState.StopRequested;
            SetOnStateChanged(WorkItemState.StopRequested);
            _controller.Stop();
        }
    }
}
