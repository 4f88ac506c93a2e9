/*
 * Thin manager over the Metrics data context: each method forwards its arguments unchanged to the
 * matching context call and returns its result. The two write methods, SaveInLogPoint and
 * MergeValues, first pass the correlation id through GetGuid from the base class.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Models.Generic.Base.Time;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    public class MetricManager : BaseManager
    {
        /// <summary>
        /// Created once in the constructor from the same connection string and user given to the
        /// base manager, and reused by every call.
        /// </summary>
        private readonly Metrics _metricsContext;

        public MetricManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            _metricsContext = new Metrics(connectionString, currentUser);
        }

        public List<Metric> GetMetricValues(List<Metric> metrics, MetricIntervalTypes metricIntervalType, DateTimeRange dateTimeRange)
        {
            return _metricsContext.SelectValues(metrics, metricIntervalType, dateTimeRange);
        }

        public List<MetricValue> GetMetricValuesInLogPoints(MetricIntervalTypes metricIntervalType, DateTimeRange dateTimeRange)
        {
            return _metricsContext.SelectValuesInLogPoints(metricIntervalType, dateTimeRange);
        }

        public Metric SaveInLogPoint(LogPoint logPoint, Metric metric, Guid correlationId)
        {
            return _metricsContext.InsertInLogPoint(logPoint, metric, GetGuid(correlationId));
        }

        /// <summary>
        /// The whole list is handed to the context in one call rather than one call per metric.
        /// </summary>
        public void MergeValues(List<Metric> saveToDatabase, Guid correlationId)
        {
            _metricsContext.MergeValues(saveToDatabase, GetGuid(correlationId));
        }
    }
}
