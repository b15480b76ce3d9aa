using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GrapeCity.ActiveReports.RdlxConverter;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ChartItems = GrapeCity.ActiveReports.Core.ReportItems.Chart;

namespace AspNetMvcApp
{
  public class Startup
  {
    public Startup(IConfiguration configuration)
    {
      Configuration = configuration;

      // Chart report items are registered once, when Startup is constructed, before any request
      // can load or serialize a report.
      ChartItems.Registry.ChartReportItemRegistrar.Register();
    }

    public IConfiguration Configuration { get; }

    // This method gets called by the runtime. Use this method to add services to the container.
    public void ConfigureServices(IServiceCollection services)
    {
      services
        .AddRdlxConverter()
        .AddMvc(options => options.EnableEndpointRouting = false)
        .AddNewtonsoftJson(options =>
                          {
                            // DefaultContractResolver keeps property names as declared instead of
                            // the camel case the Newtonsoft formatter applies by default.
                            options.SerializerSettings.ContractResolver = new DefaultContractResolver();
                          });
    }

    // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
    public void Configure(IApplicationBuilder app, IHostingEnvironment env)
    {
      // Both routers run before MVC, so their paths are matched first and other requests fall
      // through to MVC.
      app.UseRdlxConverter();
      app.UseXlsxImport();
      app.UseMvc();
    }
  }
}
