// A stand-in for the Deposco REST API, for running and testing the Deposco monitoring agent
// without a Deposco tenant. It answers only the call the agent makes (the sales orders of a
// tenant), from the orders of a JSON data file read on every request, filtered as the query asks.
// Settings: DataFile (default orders.json beside the app); User and Password, when set, must
// match the request's Basic authorization.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var app = WebApplication.CreateBuilder(args).Build();
var dataFile = app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "orders.json");
var user = app.Configuration["User"];
var expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{app.Configuration["Password"]}"));
var jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

app.MapGet("/integration/{tenantCode}/api/v1/orders", (HttpRequest request, string tenantCode, string? type, string? status,
    string? tradingPartner, DateTimeOffset? createdBefore, DateTimeOffset? plannedShipBefore, int? pageSize) =>
{
    if (user != null && request.Headers.Authorization != expectedAuthorization)
    {
        return Results.Unauthorized();
    }

    var orders = JsonSerializer.Deserialize<OrderList>(File.ReadAllText(dataFile), jsonOptions)!.Order
        .Where(o => o.BusinessUnit == tenantCode
            && (type == null || o.Type == type)
            && (status == null || o.Status == status)
            && (tradingPartner == null || o.TradingPartner == tradingPartner)
            && (createdBefore == null || o.CreatedDateTime < createdBefore)
            && (plannedShipBefore == null || o.PlannedShipDate < plannedShipBefore))
        .Take(pageSize ?? int.MaxValue)
        .ToList();

    return Results.Json(new OrderList(orders), jsonOptions);
});

app.Run();

record Order(string Number, string Type, string Status, string TradingPartner, string BusinessUnit, DateTimeOffset CreatedDateTime, DateTimeOffset? PlannedShipDate);

record OrderList(List<Order> Order);

public partial class Program
{
}
