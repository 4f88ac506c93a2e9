/*
 * Parses a function app log record's flat Properties.OriginalMessage text into typed
 * FunctionAppLogMessageProperties. The first instance built fills a static map from JSON property
 * names to PropertyInfo. The first read of FunctionAppLogMessageProperties scans the text for
 * key='value' pairs, converts each known key to its property's type, and caches the result.
 * AzureId and WorkflowRuntimeLogProperties read through that getter, so either one starts the
 * parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.ResourceLogs
{
	public class FunctionAppLog : ResourceLogBase, IEquatable<FunctionAppLog>
	{
		[JsonIgnore]
		public string AzureId
		{
			get
			{
				// Reading this parses the message; e.g. ResourceId "X" and flowName 'wf' give
				// "X/workflows/wf".
				return $"{this.ResourceId}/workflows/{this.FunctionAppLogMessageProperties.FlowName}";
			}
		}

		/// <summary>
		/// Static, so one map is shared by every instance; it uses the default case-sensitive
		/// string keys such as "flowName".
		/// </summary>
		private static Dictionary<string, System.Reflection.PropertyInfo> PropertiesByJsonName { get; set; }

		[JsonProperty("properties")]
		public FunctionAppLogProperties Properties { get; set; }

		/// <summary>
		/// Keeping for backwards compatibility.
		/// </summary>
		[JsonIgnore]
		public WorkflowRuntimeLogProperties WorkflowRuntimeLogProperties
		{
			get => FunctionAppLogMessageProperties.Properties;
			set { }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FunctionAppLog"/> class.
		/// </summary>
		public FunctionAppLog()
		{
			if (PropertiesByJsonName == null)
			{
				PropertiesByJsonName = new Dictionary<string, System.Reflection.PropertyInfo>();

				//Process the fields of the properties
				var fields = typeof(FunctionAppLogMessageProperties).GetProperties().Where(v => v.CustomAttributes.Any(cv => cv.AttributeType.Name == "JsonPropertyAttribute"));

				foreach (var field in fields)
				{
					// Takes the attribute's first constructor argument as the key, e.g. FlowName
					// maps to "flowName"; Add throws if two properties share a name.
					var name = (string)field.CustomAttributes.First(cv => cv.AttributeType.Name == "JsonPropertyAttribute").ConstructorArguments[0].Value;
					PropertiesByJsonName.Add(name, field);
				}
			}
		}

		[JsonIgnore]
		private FunctionAppLogMessageProperties _functionAppLogMessageProperties;

		/// <summary>
		/// Gets the function app log message properties deserialized from the function app record that represents a Json string.
		/// The retrieval of the custom properties from the OriginalMessage is a resource intensive function.
		/// </summary>
		[JsonIgnore]
		public FunctionAppLogMessageProperties FunctionAppLogMessageProperties
		{
			get
			{
				// Parses only on the first read; the cache is set at the end of the parse, so a
				// parse that throws is retried on the next read.
				if (_functionAppLogMessageProperties == null)
				{
					SetFunctionAppLogMessageProperties();
				}
				return _functionAppLogMessageProperties;
			}
		}



		private void SetFunctionAppLogMessageProperties()
		{
			var functionAppLogMessageProperties = new FunctionAppLogMessageProperties();
			// Properties and its OriginalMessage must be set; Regex.Match throws on null input.
			var text = Properties.OriginalMessage;

			// Message is the shortest prefix ending in '.' or ':', e.g. "Action ended.
			// flowName=..." gives "Action ended."; with neither character it is empty.
			Properties.Message = Regex.Match(text, ".+?[\\.:]").Value;

			// In a value written as '{...}', single quotes are turned into \" so the pattern below
			// cannot end the value at an inner quote followed by a comma.
			text = Regex.Replace(text, @"(='{)(.+?)(}',|$)", s => s.Groups[1].Value + s.Groups[2].Value.Replace("'", "\\\"") + s.Groups[3].Value);
			//Process the values of the record
			foreach (Match match in Regex.Matches(text, @"(?<key>\w+)='(?<value>.*?)'(,|$)", RegexOptions.IgnoreCase).Cast<Match>())
			{
				// Each match is a word key and the shortest text up to a quote followed by a comma
				// or the end; unmapped keys are skipped, and a repeated key overwrites the earlier
				// value.
				var key = match.Groups["key"].Value;
				if (PropertiesByJsonName.ContainsKey(key))
				{
					var propertyToSet = PropertiesByJsonName[key];
					var value = match.Groups["value"].Value;

					if (propertyToSet.PropertyType == typeof(Guid))
					{
						try
						{
							// An empty value leaves Guid.Empty; continue skips the checks below,
							// and a parse failure is rethrown with the key and value.
							if (!String.IsNullOrEmpty(value))
							{
								propertyToSet.SetValue(functionAppLogMessageProperties, System.Guid.Parse(value));
							}
							continue;
						}
						catch (Exception ex)
						{
							throw new Exception($"There is a problem to convert the guid with {key} with value: {value}. Property type name: {propertyToSet.PropertyType.Name}.", ex);
						}
					}

					// Strings, ints and longs go through Convert.ChangeType; other types, such as
					// SimpleError, are read as JSON.
					if (propertyToSet.PropertyType == typeof(string) || propertyToSet.PropertyType == typeof(int) || propertyToSet.PropertyType == typeof(long))
					{
						propertyToSet.SetValue(functionAppLogMessageProperties, Convert.ChangeType(value, propertyToSet.PropertyType));
					}
					else
					{

						try
						{
							propertyToSet.SetValue(functionAppLogMessageProperties, JsonConvert.DeserializeObject(value, propertyToSet.PropertyType));
						}
						catch (Exception ex)
						{
							throw new Exception($"There is a problem to convert {key} with value: {value}. Property type name: {propertyToSet.PropertyType.Name}.", ex);
						}
					}
				}
			}

			_functionAppLogMessageProperties = functionAppLogMessageProperties;
		}

		public bool Equals(FunctionAppLog other)
		{
			return other != null &&
				   this.Time == other.Time &&
				   this.ResourceId == other.ResourceId &&
				   this.Category == other.Category &&
				   this.Level == other.Level &&
				   this.OperationName == other.OperationName &&
				   EqualityComparer<FunctionAppLogProperties>.Default.Equals(this.Properties, other.Properties);
		}

		public override int GetHashCode()
		{
			// Mixes the six fields compared in Equals by multiply-and-add; overflow wraps because
			// arithmetic is unchecked by default.
			var hashCode = 1300325584;
			hashCode = hashCode * -1521134295 + this.Time.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.ResourceId);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Category);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Level);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.OperationName);
			hashCode = hashCode * -1521134295 + EqualityComparer<FunctionAppLogProperties>.Default.GetHashCode(this.Properties);
			return hashCode;
		}
	}
}
