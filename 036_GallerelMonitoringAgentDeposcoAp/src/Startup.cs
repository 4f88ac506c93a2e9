/*
 * Sets up the web host. It registers API-key authentication, MVC views, the settings service read
 * from Settings.json next to the app's binaries, shared singletons, the queued and timed
 * background services, an HttpClient factory and Swagger. It then builds the request pipeline. The
 * settings service, DeposcoInternalHolder and task queue are singletons, so every consumer
 * resolves the same instances. The runtime calls ConfigureServices before Configure.
 */
using System;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpsPolicy;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Core.Middlewares;
using Gallerel.Agent.Core.Services;
using Gallerel.Agent.Core.WorkerItems;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using Gallerel.MonitoringAgent.Deposco.App.WorkerItems;

using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Gallerel.MonitoringAgent.Deposco.App
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {


            // Both default schemes name the API key scheme, so authenticating and challenging go
            // through the handler that AddApiKeySupport adds.
            services.AddAuthentication(options =>
            {
                // This is default Api Key authentication policy name (policy-based):
                options.DefaultAuthenticateScheme = ApiKeyAuthenticationOptions.DefaultScheme;
                options.DefaultChallengeScheme = ApiKeyAuthenticationOptions.DefaultScheme;
            })
                     .AddApiKeySupport(options => { });

            services.AddControllersWithViews();

            var settingsFilePath = GetSettingsFilePath();
            

            // A factory registration, so the settings service gets the path computed above; it is
            // created on first resolve and then shared.
            services.AddSingleton<ISettingsService<SettingsModel>, SettingsService<SettingsModel>>(s =>
            {
                return new SettingsService<SettingsModel>(settingsFilePath);

            });

            // One holder for the whole process, filled by the timed background service and
            // available to any other consumer.
            services.AddSingleton<DeposcoInternalHolder>();
            services.AddSingleton<IDiagnosticsService, DiagnosticsService>();

            services.TryAddSingleton<Microsoft.AspNetCore.Http.IHttpContextAccessor, Microsoft.AspNetCore.Http.HttpContextAccessor>();

            // A new key query is created on each resolve, always enabled and holding the fixed key
            // value given here.
            services.AddTransient<IGetApiKeyQuery, InMemoryGetApiKeyQuery>((_) => new InMemoryGetApiKeyQuery(isEnabled: true, apiKeyGuid: "<API_KEY_GUID>"));

            // Calling AddControllersWithViews again returns the MVC builder, which turns on
            // runtime compilation so edited Razor views are picked up without a rebuild.
            services.AddControllersWithViews().AddRazorRuntimeCompilation();
            services.AddScoped<IViewRenderService, ViewRenderService>();


            //--- Queues are used by Middlewares (old style)
            services.AddHostedService<QueuedHostedService>();
            // A singleton, so every injection shares one queue instance.
            services.AddSingleton<IBackgroundTaskQueue, BackgroundTaskQueue>();

            // New Timed background service - will build Deposco classes and get orders
            services.AddHostedService<DeposcoBackgroundService>();

            // Provides the IHttpClientFactory that DeposcoBackgroundService takes in its
            // constructor and passes on.
            services.AddHttpClient();

            //Swagger 
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "Deposco Gallerel Agent API", Version = "v1" });
                // This scheme name must equal the reference Id used in the requirement below, or
                // the UI will not attach the key header to requests.
                c.AddSecurityDefinition("X-ApiKey", new Microsoft.OpenApi.Models.OpenApiSecurityScheme
                {
                    Description = "Api key needed to access the endpoints. X-ApiKey: My_API_Key",
                    In = Microsoft.OpenApi.Models.ParameterLocation.Header,
                    Name = ApiKeyAuthenticationOptions.HeaderName,
                    Type = Microsoft.OpenApi.Models.SecuritySchemeType.ApiKey,
                });
                // Applies the X-ApiKey scheme to every operation; the empty scope array is what a
                // non-OAuth scheme takes.
                c.AddSecurityRequirement(new Microsoft.OpenApi.Models.OpenApiSecurityRequirement
                {
                    {
                        new Microsoft.OpenApi.Models.OpenApiSecurityScheme
                        {
                            Name = ApiKeyAuthenticationOptions.HeaderName,
                            Type = Microsoft.OpenApi.Models.SecuritySchemeType.ApiKey,
                            In = Microsoft.OpenApi.Models.ParameterLocation.Header,
                            Reference = new Microsoft.OpenApi.Models.OpenApiReference
                            {
                                Type = Microsoft.OpenApi.Models.ReferenceType.SecurityScheme,
                                Id = "X-ApiKey"
                            }

                        },
                        new string[] { }
                    }
                });
            });
            //End
        }

        /// <summary>
        /// Builds the path from the app's base directory rather than the working directory; for
        /// example, a base directory of /app/ gives /app/Settings.json.
        /// </summary>
        public static string GetSettingsFilePath()
        {
            var uriBase = AppContext.BaseDirectory;
            var settingsFileName = "Settings.json";

            uriBase = System.IO.Path.Combine(uriBase, settingsFileName);

            return uriBase;
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
            // Sends the framework's ILogger output to log4net as well.
            loggerFactory.AddLog4Net();

            //Swagger
            app.UseSwagger();

            // In development the detailed exception page is shown; elsewhere, errors are
            // re-executed through /Home/Error and HSTS headers are sent.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Home/Error");
                // The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
                app.UseHsts();
            }

            // Plain HTTP requests are redirected to HTTPS before static files or any later
            // middleware handle them.
            app.UseHttpsRedirection();
            app.UseStaticFiles();

            app.UseETagger();

            // The UI reads the "v1" document that UseSwagger serves at this path. Both Swagger
            // middlewares sit ahead of UseAuthentication, so their pages are answered before the
            // API key check runs.
            app.UseSwaggerUI(c => { c.SwaggerEndpoint("/swagger/v1/swagger.json", "Deposco Gallerel Agent API"); });

            // UseRouting must come before UseAuthentication and UseAuthorization, and those before
            // UseEndpoints, so the chosen endpoint's auth metadata is applied.
            app.UseRouting();

            app.UseAuthentication();
            app.UseAuthorization();


            app.UseEndpoints(endpoints =>
            {
                // With these defaults, a request to / maps to HomeController.Index, and id is
                // optional.
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller=Home}/{action=Index}/{id?}");
            });
        }
    }

}
