/*
 * Wires the application. ConfigureServices registers MVC with the raw string input formatter and
 * Swagger generation, and binds the LdapSettings and ProductKey sections to the options the
 * controllers receive. Configure then builds the pipeline with the developer exception page,
 * Swagger JSON and UI, and MVC routing.
 */
using VALRITO.LDAPAdapter.WebAPI.Formatters;
using VALRITO.LDAPAdapter.WebAPI.Models.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Swashbuckle.AspNetCore.Swagger;

namespace VALRITO.LDAPAdapter.WebAPI
{
    public class Startup
    {
        public IConfiguration Configuration { get; }
        public IHostingEnvironment HostingEnvironment { get; }

        public Startup(IConfiguration configuration, IHostingEnvironment env)
        {
            Configuration = configuration;
            HostingEnvironment = env;
        }


        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddMvc();
            services.AddSwaggerGen(swagger =>
            {
                swagger.SwaggerDoc("v1", new Info { Title = "LDAP Adapter" });
            });

            if (HostingEnvironment.IsDevelopment())
            {
                // User secrets not being loaded
                var devConfig = new ConfigurationBuilder()
                    .AddUserSecrets<Startup>()
                    .Build();
            }

            // Sections are bound when IOptions<T>.Value is first read; a missing section leaves
            // defaults, such as a null Settings list.
            services.Configure<LdapSettings>(Configuration.GetSection("LdapSettings"));
            services.Configure<ProductKey>(Configuration.GetSection("ProductKey"));

            services.AddMvc(options =>
            {
                // Index 0 puts the raw formatter ahead of the JSON formatter, so string parameters
                // receive the body unparsed.
                options.InputFormatters.Insert(0, new RawRequestBodyInputFormatter());
            });

        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseSwagger();
			
            app.UseSwaggerUI(c =>
            {
                // The relative path resolves against the UI at /swagger, giving
                // /swagger/v1/swagger.json, which UseSwagger serves for the v1 document.
                c.SwaggerEndpoint("v1/swagger.json", "LDAP Adapter");
            });

            app.UseMvc(routes =>
            {
                // Conventional route for controllers without attribute routes; an empty path maps
                // to HomeController.Index.
                routes.MapRoute(
                    name: "default",
                    template: "{controller=Home}/{action=Index}/{id?}");
            });
        }

    }
}
