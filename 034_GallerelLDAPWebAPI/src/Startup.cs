/*
 * Registers controllers, the lazy cache, ProductKey options bound from configuration, XML
 * formatters and Swagger with examples, then builds the request pipeline. The timing middleware
 * comes first so its measurement spans everything after it. Controllers are served through both
 * attribute routes and the default conventional route.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Gallerel.LDAP.WebAPI.Formatters;
using Gallerel.LDAP.WebAPI.Middleware;
using Gallerel.LDAP.WebAPI.Models.AppSettings;
using Gallerel.LDAP.WebAPI.Models.Examples;
using Swashbuckle.AspNetCore.Filters;
using System;

namespace Gallerel.LDAP.WebAPI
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
            services.AddControllers();

            // To be able to get connectiosn from Json file
            services.AddLazyCache();

            // To read from configuration file, need to tell .NET Core
            services.Configure<ProductKey>(Configuration.GetSection("ProductKey"));

            // Inserting at index 0 makes the raw XML input formatter the first one tried for
            // request bodies, ahead of the built-in ones. The XML serializer output formatter is
            // appended after the existing ones.
            services.AddMvc(options =>
             {
                 options.InputFormatters.Insert(0, new RawXmlRequestBodyInputFormatter());
                 options.OutputFormatters.Add(new XmlSerializerOutputFormatter());
             });

            // Examples
            services.AddSwaggerExamplesFromAssemblyOf<LdapRequestJsonExample>();

            services.AddSwaggerGen(c =>
            {
                // The document name v1 must match the path given to the UI endpoint below.
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "Gallerel LDAP Web API", Version = "v1" });
                c.ExampleFilters();
            });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseMiddleware<AddCustomHeadersMiddleware>();

            app.UseHttpsRedirection();

            app.UseRouting();

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapDefaultControllerRoute();
            });

            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                // The relative path resolves against the UI page, which gives
                // swagger/v1/swagger.json under the default route prefix.
                c.SwaggerEndpoint("v1/swagger.json", "Gallerel LDAP Web API");
            });
        }
    }
}
