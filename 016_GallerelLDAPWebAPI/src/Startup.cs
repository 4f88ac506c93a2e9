/*
 * Registers typed settings bound from the Ldap, AzureApplicationInsights and ProductKeys sections,
 * and sets up controllers with the raw-text body formatter. ConfigureServices runs before
 * Configure, which builds a pipeline of routing followed by attribute-routed controller endpoints.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Swashbuckle.AspNetCore.Filters;
using Microsoft.OpenApi.Models;
using LazyCache;
using Microsoft.Extensions.Options;
using Gallerel.LDAP.WebAPI.Models.Settings;
using Microsoft.AspNetCore.Mvc.Authorization;
using Gallerel.LDAP.WebAPI.Models.AppSettings;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Gallerel.LDAP.WebAPI.Models.Examples;
using System.Collections.Generic;
using Gallerel.LDAP.WebAPI.Formatters;
using Gallerel.Protocols;
using Gallerel.LDAP.Libraries.Models;
using Gallerel.LDAP.WebAPI.Models;

namespace Gallerel.LDAP.WebAPI
{
    public class Startup
    {
        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            #region Settings
            // Retrieve App Settings
            services.AddOptions();

            // Configure the Ldap connectionstrings/settings.
            services.Configure<LdapSettings>(Configuration.GetSection("Ldap"));
            services.Configure<AzureApplicationInsights>(Configuration.GetSection("AzureApplicationInsights"));
            // Binding a List<ProductKey> lets the ProductKeys section be an array, with each
            // element becoming one CustomerName and Key pair.
            services.Configure<List<ProductKey>>(Configuration.GetSection("ProductKeys"));
            
            #endregion

            // Inserting at index 0 puts the formatter ahead of the built-in ones, so string
            // parameters with JSON content get the raw text instead of a JSON-deserialized value.
            services.AddControllers(options => options.InputFormatters.Insert(0, new RawXmlRequestBodyInputFormatter()));
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // UseRouting must come before UseEndpoints, because it picks the endpoint that
            // UseEndpoints then runs.
            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
