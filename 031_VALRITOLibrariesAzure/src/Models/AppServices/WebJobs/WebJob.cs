/*
 * Maps App Service WebJob JSON onto Newtonsoft-attributed classes. WebJob wraps a WebJobProperties
 * block with the job's status, URLs and settings. Each triggered run is a WebJobTriggeredJobRun,
 * the type used both for a job's latest run and for each entry in WebJobsHistory. WebJobsHistory
 * is internal, so only this assembly can use it.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebJobs;

public class WebJob : AzureResource
{
    [JsonProperty("properties")]
    public WebJobProperties Properties { get; set; }
}

public class WebJobProperties
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("error")]
    public string Error { get; set; }

    [JsonProperty("extra_info_url")]
    public string Extra_Info_Url { get; set; }

    [JsonProperty("run_command")]
    public string Run_Command { get; set; }

    [JsonProperty("settings")]
    public Dictionary<string, string> Settings { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; }

    /// <summary>
    /// Non-nullable bool, so a missing key reads as false.
    /// </summary>
    [JsonProperty("using_sdk")]
    public bool Using_SDK { get; set; }

    [JsonProperty("history_url")]
    public string History_Url { get; set; }

    [JsonProperty("scheduler_logs_url")]
    public string Scheduler_Logs_Url { get; set; }

    /// <summary>
    /// Same type as each entry of WebJobsHistory.Runs; stays null when the key is absent.
    /// </summary>
    [JsonProperty("latest_run")]
    public WebJobTriggeredJobRun Latest_Run { get; set; }

    [JsonProperty("detailed_status")]
    public string Detailed_Status { get; set; }

    [JsonProperty("log_url")]
    public string Log_Url { get; set; }
}

/// <summary>
/// Holds the "runs" array of a history response. Being internal, it is visible only within this
/// assembly.
/// </summary>
internal class WebJobsHistory
{
    [JsonProperty("runs")]
    public List<WebJobTriggeredJobRun> Runs { get; set; }
}

public class WebJobTriggeredJobRun
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    /// <summary>
    /// Start_Time and End_Time are non-nullable, so a missing key reads as DateTime.MinValue.
    /// </summary>
    [JsonProperty("start_time")]
    public DateTime Start_Time { get; set; }

    [JsonProperty("end_time")]
    public DateTime End_Time { get; set; }

    /// <summary>
    /// Newtonsoft parses a TimeSpan from its string form; for example "00:01:30" becomes 90
    /// seconds.
    /// </summary>
    [JsonProperty("duration")]
    public TimeSpan Duration { get; set; }

    [JsonProperty("output_url")]
    public string Output_Url { get; set; }

    [JsonProperty("error_url")]
    public string Error_Url { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; }

    [JsonProperty("job_name")]
    public string Job_Name { get; set; }

    [JsonProperty("trigger")]
    public string Trigger { get; set; }
}
