// Stand-in for the maker's cloud web service, which can't be had. An ASP.NET Core app bound to 127.0.0.1:
// POST /api takes the signed JSON calls of ValdaNex (CloudService does their work), GET /thumbs/<id>.png serves
// store thumbnails, POST /webservice/download serves purchased designs to a form post, and /admin/* lets a run
// record a store purchase or read the password-reset mails that were "sent".
// Start: dotnet run --project stubs/CloudServer -- --port 5080 [--data DIR]; the client finds it through
// DRAVEBEX_CLOUD_URL=http://127.0.0.1:5080, and both share the API secret DRAVEBEX_CLOUD_SECRET.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CloudServer
{
    public sealed class CloudServerHost : IAsyncDisposable
    {
        private readonly WebApplication app;

        public CloudService Service { get; }

        /// <summary>Base address, e.g. http://127.0.0.1:5080.</summary>
        public string Url { get; }

        private CloudServerHost(WebApplication app, CloudService service)
        {
            this.app = app;
            Service = service;
            Url = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
                .Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
        }

        /// <summary>Starts the server on 127.0.0.1:port (0 picks a free port); state is kept in dataDir if given.</summary>
        public static CloudServerHost Start(int port = 0, string dataDir = null) => StartAsync(port, dataDir).GetAwaiter().GetResult();

        public static async Task<CloudServerHost> StartAsync(int port = 0, string dataDir = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            var service = new CloudService(dataDir);

            app.MapPost("/api", async context =>
            {
                var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                var baseUrl = $"{context.Request.Scheme}://{context.Request.Host}";
                var (status, reply) = service.Handle(body, baseUrl);
                context.Response.StatusCode = status;
                if (reply != null)
                {
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(reply.ToString(Newtonsoft.Json.Formatting.None));
                }
            });
            app.MapGet("/thumbs/{id}.png", (long id) => service.GetStoreThumb(id) is byte[] png ? Results.Bytes(png, "image/png") : Results.NotFound());
            app.MapPost("/webservice/download", async context =>
            {
                var form = await context.Request.ReadFormAsync();
                var data = service.DownloadPurchased(form["designId"], form["email"], form["password"], form["override"], form["token"]);
                if (data == null)
                    context.Response.StatusCode = StatusCodes.Status403Forbidden;
                else
                    await context.Response.Body.WriteAsync(data);
            });
            app.MapPost("/admin/purchase", (string email, long design) => service.Purchase(email, design) ? Results.Ok() : Results.NotFound());
            app.MapGet("/admin/outbox", () => Results.Json(service.Outbox.ToList()));

            await app.StartAsync();
            return new CloudServerHost(app, service);
        }

        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        public static async Task Main(string[] args)
        {
            string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            await using var host = await StartAsync(int.TryParse(Arg("--port"), out var port) ? port : 5080, Arg("--data"));
            Console.WriteLine("Cloud server listening on " + host.Url);
            await host.WaitForShutdownAsync();
        }
    }
}
