// A stand-in for the Anypoint CloudHub API v2, for running the CloudHub library without an
// Anypoint account. It answers the calls of the library's ApplicationsManager (applications, one
// application, its deployments a page at a time, by creation date when orderByDate is ASC or DESC,
// its logs) from a JSON data file read on every request. Settings: DataFile (default cloudhub.json
// beside the app); User and Password, when set, must match the request's Basic authorization
// ("user@environment:password" as the library sends).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var app = WebApplication.CreateBuilder(args).Build();
var dataFile = app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "cloudhub.json");
var user = app.Configuration["User"];
var expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{app.Configuration["Password"]}"));

JsonNode Data() => JsonNode.Parse(File.ReadAllText(dataFile))!;
JsonArray Of(string part, string domain) => (Data()[part]?[domain] as JsonArray) ?? new JsonArray();
bool Allowed(HttpRequest request) => user == null || request.Headers.Authorization == expectedAuthorization;
DateTimeOffset Created(JsonNode? deployment) => DateTimeOffset.Parse((string)deployment!["createTime"]!, CultureInfo.InvariantCulture);

var api = app.MapGroup("/cloudhub/api/v2/applications");

api.MapGet("", (HttpRequest request) => Allowed(request) ? Results.Text(Data()["applications"]!.ToJsonString(), "application/json") : Results.Unauthorized());

api.MapGet("/{domain}", (HttpRequest request, string domain) =>
{
    if (!Allowed(request)) return Results.Unauthorized();
    var application = Data()["applications"]!.AsArray().FirstOrDefault(a => (string?)a!["domain"] == domain);
    return application == null ? Results.NotFound() : Results.Text(application.ToJsonString(), "application/json");
});

api.MapGet("/{domain}/deployments", (HttpRequest request, string domain, int? limit, int? offset, string? orderByDate) =>
{
    if (!Allowed(request)) return Results.Unauthorized();
    var deployments = Of("deployments", domain);
    var ordered = orderByDate?.ToUpperInvariant() switch
    {
        "DESC" => deployments.OrderByDescending(Created),
        "ASC" => deployments.OrderBy(Created),
        _ => deployments.AsEnumerable()
    };
    var page = ordered.Skip(offset ?? 0).Take(limit ?? 25).Select(d => d!.DeepClone());
    return Results.Text(new JsonObject { ["data"] = new JsonArray(page.ToArray()), ["total"] = deployments.Count }.ToJsonString(), "application/json");
});

api.MapGet("/{domain}/logs", (HttpRequest request, string domain, int? limit) =>
    Allowed(request) ? Results.Text(new JsonArray(Of("logs", domain).Take(limit ?? 100).Select(l => l!.DeepClone()).ToArray()).ToJsonString(), "application/json") : Results.Unauthorized());

app.Run();
