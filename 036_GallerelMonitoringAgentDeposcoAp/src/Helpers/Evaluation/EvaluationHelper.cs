/*
 * Grades how long orders have existed since CreatedDateTime against warning and error ages, either
 * returning one status for a list or setting StatusCode on a single order.
 */
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;
using Gallerel.MonitoringAgent.Deposco.App.Models.DeposcoApiResponses;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers.Evaluation
{
    public static class EvaluationHelper
    {
        /// <summary>
        /// Error is tested before Warning, so an order past both limits gives Error. An empty list
        /// gives Success. An age exactly equal to a limit counts as exceeding it.
        /// </summary>
        internal static ResourceStatusCode CheckIfAnyOrderExceededThreshold(List<Order> orders, TimeSpanThreshold timeSpanThreshold)
        {
            if (orders.Any(order => DateTimeOffset.UtcNow - order.CreatedDateTime >= timeSpanThreshold.ErrorTimeSpan))
            { return ResourceStatusCode.Error; }

            if (orders.Any(order => DateTimeOffset.UtcNow - order.CreatedDateTime >= timeSpanThreshold.WarningTimeSpan))
            { return ResourceStatusCode.Warning; }

            return ResourceStatusCode.Success;
        }

        internal static void EvaluateIfOrderExceededThreshold(Order order, TimeSpan errorTimeSpan, TimeSpan warningTimeSpan)
        {
            order.StatusCode = ResourceStatusCode.Success;

            var isGreaterErrorTimeSpan = DateTimeOffset.UtcNow - order.CreatedDateTime > errorTimeSpan;

            if (isGreaterErrorTimeSpan)
            {
                order.StatusCode = ResourceStatusCode.Error;
            }

            var isGreaterWarningTimeSpan = DateTimeOffset.UtcNow - order.CreatedDateTime > warningTimeSpan;

            // Error takes precedence over Warning. Here an age exactly at a limit does not exceed
            // it: with warning 1h and error 4h, an order exactly 4h old gets Warning.
            if (isGreaterWarningTimeSpan && !isGreaterErrorTimeSpan)
            {
                order.StatusCode = ResourceStatusCode.Warning;
            }
        }
    }
}
