using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Braroren.Selneren.Tests.Helpers
{
    /// <summary>
    /// Answers the update check's downloads in turn through the default web proxy, a loopback
    /// listener, so no request leaves the machine; a null body answers 404 (nothing published).
    /// The HTTPS tunnel the program asks for is opened here and answered with a certificate made
    /// for this server, which the program trusts only while the server runs.
    /// </summary>
#pragma warning disable SYSLIB0014 // DataService downloads with WebClient, which takes WebRequest's default proxy.
    internal sealed class LoopbackUpdateServer : IDisposable
    {
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly X509Certificate2 _certificate;
        private readonly IWebProxy _previousProxy = WebRequest.DefaultWebProxy;

        /// <summary>
        /// Each request's first line, with the request inside the tunnel after " | ".
        /// </summary>
        public BlockingCollection<string> Requests { get; } = new();

        public LoopbackUpdateServer(params string[] bodies)
        {
            using var key = RSA.Create(2048);
            using var certificate = new CertificateRequest("CN=updates.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            _certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
            _listener.Start();
            Task.Run(async () =>
            {
                foreach (string body in bodies)
                {
                    await Answer(body);
                }
            });
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}");
            ServicePointManager.ServerCertificateValidationCallback = (sender, served, chain, errors) => served?.GetCertHashString() == _certificate.GetCertHashString();
        }

        private async Task Answer(string body)
        {
            using var client = await _listener.AcceptTcpClientAsync();
            Stream stream = client.GetStream();
            string request = await ReadHead(stream);
            if (request.StartsWith("CONNECT "))
            {
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                var tunnel = new SslStream(stream);
                await tunnel.AuthenticateAsServerAsync(_certificate);
                stream = tunnel;
                request += " | " + await ReadHead(stream);
            }
            Requests.Add(request);
            byte[] content = Encoding.UTF8.GetBytes(body ?? "");
            await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {(body == null ? "404 Not Found" : "200 OK")}\r\n"
                + $"Content-Length: {content.Length}\r\nConnection: close\r\n\r\n").Concat(content).ToArray());
            await stream.FlushAsync();
        }

        /// <summary>
        /// Reads a request head byte by byte, so nothing after it is taken from the stream, and
        /// returns its first line.
        /// </summary>
        private static async Task<string> ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            var buffer = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(buffer) == 1)
            {
                head.Append((char)buffer[0]);
            }
            return head.ToString().Split("\r\n")[0];
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _previousProxy;
            ServicePointManager.ServerCertificateValidationCallback = null;
            _listener.Stop();
            _certificate.Dispose();
        }
    }
#pragma warning restore SYSLIB0014
}
