// Replacement for the vendor's servers (see README): the app's web API (every host it names),
// answered from the made-up catalogue.json beside this file. Reached as an HTTP proxy: requests
// arrive in absolute form and are routed by Host and path (Api.cs); the one https URL arrives as
// CONNECT, whose tunnel is ended here with a self-signed certificate made at start.
using System;
using System.Buffers;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace VideoServer
{
    /// <summary>
    /// One running replacement server. Start it in-process with <see cref="Start"/>, or run the
    /// program (`dotnet run --project stubs/VideoServer -- --urls http://127.0.0.1:PORT`).
    /// Each instance has its own state (accounts, comments, history) loaded fresh from the catalogue.
    /// </summary>
    public sealed class Server
    {
        private static readonly Lazy<X509Certificate2> certificate = new Lazy<X509Certificate2>(MakeCertificate);
        private static readonly object logLock = new object();

        /// <summary>Where recorded things are printed; the console unless a host sets another writer.</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>The self-signed certificate that ends CONNECT tunnels (CN and SANs: the app's hosts, localhost, 127.0.0.1).</summary>
        public static X509Certificate2 Certificate { get { return certificate.Value; } }

        public WebApplication App { get; private set; }
        public Api Api { get; private set; }

        /// <summary>The loopback port it listens on; use http://127.0.0.1:Port as http_proxy and https_proxy.</summary>
        public int Port { get; private set; }
        public string ProxyUrl { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Requests (and tunnel handshakes) being answered now in this process, and requests begun or ended so far: a host waits on these until the app is idle.</summary>
        public static int InFlight;
        public static long Activity;

        /// <summary>Set by a phone host while none of the phone's radios is on: every request is refused (the connection is dropped unanswered).</summary>
        public static bool Refusing;

        /// <summary>Starts a server on 127.0.0.1:port (0 = a free port) and returns once it listens.</summary>
        public static Server Start(int port = 0)
        {
            return Create(new string[0], port);
        }

        public void Stop()
        {
            // Off the caller's thread: a phone host's UI thread has a SynchronizationContext nobody pumps while it waits here.
            Task.Run(async () =>
            {
                await App.StopAsync(new CancellationTokenSource(TimeSpan.FromSeconds(1)).Token);
                await App.DisposeAsync();
            }).GetAwaiter().GetResult();
        }

        public static void Main(string[] args)
        {
            Server server = Create(args, null);
            Log("listening on " + server.ProxyUrl + " (set http_proxy and https_proxy to it); Ctrl+C stops");
            Thread.Sleep(Timeout.Infinite);
        }

        private static Server Create(string[] args, int? port)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.Services.AddRouting();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.ConfigureEndpointDefaults(listen =>
                {
                    listen.Protocols = HttpProtocols.Http1;
                    listen.Use(next => connection => Tunnel(connection, next));
                });
                if (port != null) kestrel.Listen(IPAddress.Loopback, port.Value);
            });
            if (port == null && string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:0");

            Server server = new Server();
            server.App = builder.Build();
            server.App.Use(async (context, next) =>
            {
                if (Refusing) { context.Abort(); return; }
                Interlocked.Increment(ref InFlight);
                Interlocked.Increment(ref Activity);
                try { await next(); }
                finally { Interlocked.Decrement(ref InFlight); Interlocked.Increment(ref Activity); }
            });
            server.Api = new Api();
            server.Api.Map(server.App);
            server.App.StartAsync().GetAwaiter().GetResult();
            string address = server.App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.Port = new Uri(address).Port;
            return server;
        }

        /// <summary>Prints one recorded thing, prefixed with [server].</summary>
        public static void Log(string line)
        {
            lock (logLock) { Out.WriteLine("[server] " + line); Out.Flush(); }
        }

        /// <summary>
        /// Connection middleware: a connection that opens with CONNECT gets "200 Connection
        /// established", then TLS with <see cref="Certificate"/>, and the tunnelled HTTP goes on to
        /// the same routes. Any other connection is passed on untouched.
        /// </summary>
        private static async Task Tunnel(ConnectionContext connection, ConnectionDelegate next)
        {
            PipeReader input = connection.Transport.Input;
            ReadResult read = await input.ReadAsync();
            long seen = 0;
            while (read.Buffer.Length < 8 && !read.IsCompleted)
            {
                seen = read.Buffer.Length;
                input.AdvanceTo(read.Buffer.Start, read.Buffer.End);
                read = await input.ReadAsync();
            }
            ReadOnlySequence<byte> buffer = read.Buffer;
            byte[] first = buffer.Slice(0, Math.Min(8, buffer.Length)).ToArray();
            if (Encoding.ASCII.GetString(first) != "CONNECT ")
            {
                input.AdvanceTo(buffer.Start, buffer.GetPosition(seen));
                await next(connection);
                return;
            }
            int end;
            while ((end = IndexOf(buffer.ToArray(), "\r\n\r\n")) < 0)
            {
                if (read.IsCompleted) return;
                input.AdvanceTo(buffer.Start, buffer.End);
                read = await input.ReadAsync();
                buffer = read.Buffer;
            }
            string head = Encoding.ASCII.GetString(buffer.Slice(0, end).ToArray());
            input.AdvanceTo(buffer.GetPosition(end + 4));
            Log("tunnel " + head.Split('\r')[0]);
            await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));

            IDuplexPipe plain = connection.Transport;
            using (SslStream tls = new SslStream(new PipeStream(input.AsStream(true), plain.Output.AsStream(true))))
            {
                Interlocked.Increment(ref InFlight);
                try { await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = Certificate }); }
                catch (Exception e) { Log("tunnel TLS failed: " + e.Message); return; }
                finally { Interlocked.Decrement(ref InFlight); Interlocked.Increment(ref Activity); }
                connection.Transport = new DuplexPipe { Input = PipeReader.Create(tls), Output = PipeWriter.Create(tls) };
                try { await next(connection); }
                finally { connection.Transport = plain; }
            }
        }

        private static int IndexOf(byte[] bytes, string text)
        {
            byte[] pattern = Encoding.ASCII.GetBytes(text);
            return bytes.AsSpan().IndexOf(pattern);
        }

        private static X509Certificate2 MakeCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=api.microblog.example, O=VideoServer stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                foreach (string host in Api.Hosts) names.AddDnsName(host);
                names.AddDnsName("localhost");
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
                }
            }
        }

        private sealed class DuplexPipe : IDuplexPipe
        {
            public PipeReader Input { get; set; }
            public PipeWriter Output { get; set; }
        }

        /// <summary>One stream reading from the connection's input and writing to its output, for SslStream.</summary>
        private sealed class PipeStream : Stream
        {
            private readonly Stream reader, writer;
            public PipeStream(Stream reader, Stream writer) { this.reader = reader; this.writer = writer; }
            public override bool CanRead { get { return true; } }
            public override bool CanWrite { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override int Read(byte[] buffer, int offset, int count) { return reader.Read(buffer, offset, count); }
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) { return reader.ReadAsync(buffer, offset, count, token); }
            public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken token = default) { return reader.ReadAsync(buffer, token); }
            public override void Write(byte[] buffer, int offset, int count) { writer.Write(buffer, offset, count); }
            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token) { return writer.WriteAsync(buffer, offset, count, token); }
            public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken token = default) { return writer.WriteAsync(buffer, token); }
            public override void Flush() { writer.Flush(); }
            public override Task FlushAsync(CancellationToken token) { return writer.FlushAsync(token); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }

        /// <summary>Leaves Ctrl+C and SIGTERM to the process that hosts the server.</summary>
        private sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken token) { return Task.CompletedTask; }
            public Task StopAsync(CancellationToken token) { return Task.CompletedTask; }
        }
    }
}
