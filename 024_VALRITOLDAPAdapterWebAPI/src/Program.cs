/*
 * Entry point. CreateDefaultBuilder supplies Kestrel, logging, and configuration from appsettings
 * files, environment variables and command-line arguments, and then Startup registers services and
 * the request pipeline.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
namespace VALRITO.LDAPAdapter.WebAPI
{
    public class Program
    {
        public static void Main(string[] args)
        {
            BuildWebHost(args).Run();
        }

        public static IWebHost BuildWebHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>()
                .Build();
    }
}
