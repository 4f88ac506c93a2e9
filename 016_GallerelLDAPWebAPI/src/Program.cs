/*
 * Starts the web host with Startup as its configuration class and adds an extra JSON settings file
 * in the Development environment.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Gallerel.LDAP.WebAPI
{
    public class Program
    {
        public static void Main(string[] args)
        {           
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                })
                    .ConfigureAppConfiguration((context, config) =>
                    {
                        // Configuration via files.
                        var environment = context.HostingEnvironment.EnvironmentName ?? "Development";

                        // A null environment name is treated as Development. The file is optional,
                        // so its absence is no error, and reloadOnChange re-reads edits at run
                        // time. As a later source, its keys override those from earlier ones.
                        if (environment == "Development")
                            config.AddJsonFile("appsettings.development.json", optional: true, reloadOnChange: true);
                    });
    }
}
