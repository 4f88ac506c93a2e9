/*
 * Stores one metric reading as raw bytes and converts it to and from decimal, long, int, double
 * and UTF-8 string. Each accessor first checks the supplied metric's MetricDataType against the
 * requested type, then reads or replaces the whole Value array. Value must already hold bytes of
 * the needed width before any Get or Add call. The check uses the metric passed in, not the Metric
 * property.
 */
using System;
using System.Data.Services.Common;
using System.IO;
using System.Text;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("MetricValueId")]
    public class MetricValue
    {
        public Guid? MetricValueId { get; set; }
        public Metric Metric { get; set; }
        public MetricIntervalTypes MetricIntervalType { get; set; }
        public DateTime DateTime { get; set; }

        public byte[] Value { get; set; }
        public byte[] Timestamp { get; set; }

        /// <summary>
        /// Throws when the metric's type is neither Undefined nor Decimal, and when Value is shorter
        /// than 16 bytes.
        /// </summary>
        public decimal GetDecimalValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);

            // Reads the 16-byte layout that BinaryWriter.Write(decimal) produces in
            // SetDecimalValue; any bytes after the first 16 are ignored.
            using (var str = new MemoryStream(this.Value))
            using (var reader = new BinaryReader(str))
            {
                return reader.ReadDecimal();
            }
        }

        public void SetDecimalValue(Metric metric, decimal value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);

            using (var str = new MemoryStream())
            using (var writer = new BinaryWriter(str))
            {
                writer.Write(value);
                // ToArray copies the 16 written bytes, and this runs before the writer and stream
                // are disposed.
                this.Value = str.ToArray();
            }
        }

        public long GetLongValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
            // Reads the first 8 bytes in the machine's byte order, matching what SetLongValue
            // writes with BitConverter.GetBytes.
            return BitConverter.ToInt64(this.Value, 0);
        }

        public void SetLongValue(Metric metric, long value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
            this.Value = BitConverter.GetBytes(value);
        }

		public void AddLongValue(Metric metric, long addValue)
		{
			this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
			// Reads the current value, adds, and replaces Value with the new 8 bytes: stored 5
			// plus addValue 3 leaves the bytes of 8. Overflow wraps unless the build turns on
			// checked arithmetic.
			long value = BitConverter.ToInt64(this.Value, 0) + addValue;
			this.Value = BitConverter.GetBytes(value);
		}

		public int GetIntValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);
            // Reads only the first 4 bytes; a longer array, possible when the metric is Undefined,
            // has its remaining bytes ignored.
            return BitConverter.ToInt32(this.Value, 0);
        }

        public void SetIntValue(Metric metric, int value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);
            this.Value = BitConverter.GetBytes(value);
        }

		public void AddIntValue(Metric metric, int addValue)
		{
			this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);
			// Same read, add and write as AddLongValue with 4-byte values, e.g. 10 plus -4 stores
			// the bytes of 6.
			int value = BitConverter.ToInt32(this.Value, 0) + addValue;
			this.Value = BitConverter.GetBytes(value);
		}

		public double GetDoubleValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Double);
            return BitConverter.ToDouble(this.Value, 0);
        }

        public void SetDoubleValue(Metric metric, double value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Double);
            this.Value = BitConverter.GetBytes(value);
        }

        public string GetStringValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);
            // Decodes the entire array as UTF-8; an empty array gives an empty string.
            return Encoding.UTF8.GetString(this.Value);
        }

        public void SetStringValue(Metric metric, string value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);
            // A null value throws from Encoding.GetBytes before Value changes.
            this.Value = Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// A metric with data type Undefined passes every conversion, so its bytes may be read as any
        /// type.
        /// </summary>
        private void ThrowExceptionOnInvalidConversion(MetricDataTypes from, MetricDataTypes to)
        {
            if (from != MetricDataTypes.Undefined && from != to)
            {
                throw new NotSupportedException(String.Format("Metric Data Type are note equal {0} <> {1}", from, to));
            }
        }
    }
}
