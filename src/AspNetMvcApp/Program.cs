using System.Linq;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;

namespace AspNetMvcApp
{
  internal class Program
  {
    public static void Main(string[] args)
    {
      BuildWebHost(args).Run();
    }

    /// <summary>
    /// The first argument is the port to listen on; only the remaining arguments go to the default
    /// builder.
    /// </summary>
    static IWebHost BuildWebHost(string[] args) =>
      WebHost.CreateDefaultBuilder(args.Skip(1).ToArray())
             .UseStartup<Startup>()
             .UseKestrel(options => options.AllowSynchronousIO = true)
             .UseUrls($"http://127.0.0.1:{args.First()}")
             .Build();
  }
}
