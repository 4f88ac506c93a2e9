/*
 * Counts events per log point in second, minute, hour and day buckets and persists the counts
 * through MetricManager. CreateMetrics defines the single event-count metric. Add increments, for
 * each of a log point's metrics, one counter per enabled interval, keyed by interval and bucket
 * start. Complete later takes the counts gathered on separate log point objects and attaches them
 * to the given log points, first saving the metric for any log point that lacks it. It then merges
 * all the values in one call. The managers are created lazily from the same connection string and
 * domain user.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core.Helpers
{
    public class LogPointMetricHelper : BaseManager
    {
        private const string EVENTS_IN_LOG_POINT = "Number of events";

        private readonly string _domainUser;

        private AuditManager privateAuditManager;
        private SystemParameterManager privateSystemParameterManager;
        private MetricManager privateMetricManager;

        internal AuditManager AuditManager
        {
            get { return GetManager(ref privateAuditManager); }
        }

        internal SystemParameterManager SystemParameterManager
        {
            get { return GetManager(ref privateSystemParameterManager); }
        }

        internal MetricManager MetricManager
        {
            get { return GetManager(ref privateMetricManager); }
        }

        /// <summary>
        /// Builds the manager on first use through a constructor taking the connection string and
        /// domain user, then stores it in the referenced field so later calls reuse it.
        /// </summary>
        private T GetManager<T>(ref T privateManager)
        {
            if (privateManager == null)
            {
                var manager = Activator.CreateInstance(typeof(T), new object[] { _connectionString, _domainUser });

                privateManager = (T)manager;

            }
            return privateManager;
        }

        public LogPointMetricHelper(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            _domainUser = domainUser;
        }

        public List<Metric> CreateMetrics()
        {
            return new List<Metric>()
            {
                new Metric()
                {
                    // All four interval flags are set, so Add records each event in four buckets,
                    // one per interval.
                    Name = EVENTS_IN_LOG_POINT,
                    MetricDataType = MetricDataTypes.Long,
                    MetricIntervalTypes = MetricIntervalTypes.Seconds | MetricIntervalTypes.Minutes | MetricIntervalTypes.Hours | MetricIntervalTypes.Days
                }
            };
        }

        public void Add(LogPoint logPoint)
        {
            foreach (var metric in logPoint.Metrics)
            {
                AddOrUpdateMetric(logPoint, metric, MetricIntervalTypes.Seconds, DateTimes.Unit.Second);
                AddOrUpdateMetric(logPoint, metric, MetricIntervalTypes.Minutes, DateTimes.Unit.Minute);
                AddOrUpdateMetric(logPoint, metric, MetricIntervalTypes.Hours, DateTimes.Unit.Hour);
                AddOrUpdateMetric(logPoint, metric, MetricIntervalTypes.Days, DateTimes.Unit.Day);
            }
        }

        /// <summary>
        /// Does nothing unless the metric's flags include this interval. Two events whose LastSeen
        /// values fall in the same bucket share a key, so the first creates a value of 1 and the
        /// second adds 1 to it.
        /// </summary>
        private void AddOrUpdateMetric(LogPoint logPoint, Metric metric, MetricIntervalTypes metricIntervalType, DateTimes.Unit startOf)
        {
            if (metric.MetricIntervalTypes.HasFlag(metricIntervalType))
            {
                if (metric.MetricValues == null)
                {
                    metric.MetricValues = new ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue>();
                }

                // LastSeen must be set; the bucket start comes from DateTimes.StartOf for the
                // given unit.
                var dateAndTime = DateTimes.StartOf(logPoint.LastSeen.Value, startOf);
                var dictionaryKey = new KeyValuePair<MetricIntervalTypes, DateTime>(metricIntervalType, dateAndTime);

                MetricValue value;
                if (metric.MetricValues.TryGetValue(dictionaryKey, out value))
                {
                    value.AddLongValue(metric, 1);
                }
                else
                {
                    //Add this value directly. It means that the value was not found above.
                    var metricValue = new MetricValue()
                    {
                        MetricIntervalType = metricIntervalType,
                        DateTime = dateAndTime
                    };
                    metricValue.SetLongValue(metric, 1);

                    metric.MetricValues.TryAdd(dictionaryKey, metricValue);
                }
            }
        }


        /// <summary>
        /// Each log point needs EndPointId and MessageTypeId set. logPointsWithData must hold its
        /// key with exactly one event-count metric; otherwise the dictionary lookup or Single
        /// throws.
        /// </summary>
        public void Complete(List<LogPoint> logPoints, ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> logPointsWithData)
        {
            // One sequential guid is generated here and used both for the saves in the loop and
            // for the final merge.
            var sequentialGuid = SequentialGuid.NewSequentialGuid();
            var metrics = new List<Metric>();

            foreach (var logPoint in logPoints)
            {
                var logPointKey = new KeyValuePair<int, int>(logPoint.EndPoint.EndPointId.Value, logPoint.MessageType.MessageTypeId.Value);

                // SingleOrDefault throws if a log point holds more than one metric with this name.
                var metric = logPoint.Metrics.SingleOrDefault((Metric m) => { return m.Name == EVENTS_IN_LOG_POINT; });

                if (metric == null)
                {
                    // When the log point lacks the metric, the definition is taken from the data
                    // copy and saved against this log point. The metric that is returned is then
                    // attached.
                    metric = logPointsWithData[logPointKey].Metrics.Single((Metric m) => { return m.Name == EVENTS_IN_LOG_POINT; });
                    metric = MetricManager.SaveInLogPoint(logPoint, metric, GetGuid(sequentialGuid));
                    logPoint.Metrics.Add(metric);
                }

                // The assignment shares the accumulated values dictionary from the data copy by
                // reference.
                metric.MetricValues = logPointsWithData[logPointKey].Metrics.Single((Metric m) => { return m.Name == EVENTS_IN_LOG_POINT; }).MetricValues;
                metrics.Add(metric);

            }

            // Merging happens once, after every metric has been collected.
            MetricManager.MergeValues(metrics, GetGuid(sequentialGuid));
        }

    }
}
