/*
 * Extension methods that attach the report and Excel-import routes to an app. AddRdlxConverter
 * registers the routing services that the UseRouter calls behind UseRdlxConverter and
 * UseXlsxImport depend on, so it must run during service configuration.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace GrapeCity.ActiveReports.RdlxConverter
{
  public static class WebHostBuilderExtensions
  {
    public static IApplicationBuilder UseRdlxConverter(this IApplicationBuilder builder)
    {
      RdlxConverterMiddleware.Configure(builder);
      return builder;
    }

    public static IApplicationBuilder UseXlsxImport(this IApplicationBuilder builder)
    {
      ImportXlsxMiddleware.Configure(builder);
      return builder;
    }

    public static IServiceCollection AddRdlxConverter(this IServiceCollection services)
    {
      return services.AddRouting();
    }
  }
}
