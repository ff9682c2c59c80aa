// Stand-in for the account service and the game server: starts both on the settings' host and ports.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] aArgs)
        {
            ServerSettings vSettings = ServerSettings.Load(aArgs);
            WebApplication vWeb = StartWeb(vSettings);
            Game.GameServer.Start(vSettings.GamePort, vSettings.AvatarUrlFormat);
            Console.WriteLine("REST on https://{0}:{1}, checks and avatars on http://{0}:{2}", vSettings.Host, vSettings.RestPort, vSettings.HttpPort);
            vWeb.WaitForShutdown();
        }

        /// <summary>The REST API over HTTPS (the pinned test certificate) and the connectivity check and avatars over HTTP; non-blocking.</summary>
        public static WebApplication StartWeb(ServerSettings aSettings)
        {
            X509Certificate2 vCertificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(AppContext.BaseDirectory, "server.pfx"), string.Empty);
            WebApplicationBuilder vBuilder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            vBuilder.Logging.ClearProviders();
            vBuilder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Parse(aSettings.Host), aSettings.RestPort, l => l.UseHttps(vCertificate));
                k.Listen(IPAddress.Parse(aSettings.Host), aSettings.HttpPort);
            });
            WebApplication vWeb = vBuilder.Build();
            RestApi.Map(vWeb, aSettings);
            vWeb.Start();
            return vWeb;
        }
    }
}
