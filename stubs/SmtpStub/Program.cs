// Stand-in for the mail server: the users' own SMTP server can't be had here, so this small one on
// loopback, built on the SmtpServer package, takes what MailNet sends. Port 25 is plain with no
// login (Enviar); port 587 offers STARTTLS and requires the login given as its two arguments
// (EnviarConPuerto). Started as `dotnet run --project stubs/SmtpStub -- usuario clave`.
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStub
{
    public class Correo
    {
        public string De;
        public string[] Para;
        public string Mensaje;
    }

    public class Servidor : MessageStore, IUserAuthenticator
    {
        public readonly ConcurrentQueue<Correo> Recibidos = new ConcurrentQueue<Correo>();
        public readonly X509Certificate2 Certificado;
        private readonly string usuario;
        private readonly string clave;

        public Servidor(string usuario, string clave)
        {
            this.usuario = usuario;
            this.clave = clave;
            using (RSA rsa = RSA.Create(2048))
            {
                CertificateRequest solicitud = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                X509Certificate2 propio = solicitud.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
                // Reloaded from PFX so that SslStream can use its private key.
                Certificado = X509CertificateLoader.LoadPkcs12(propio.Export(X509ContentType.Pfx), null);
            }
        }

        public Task Iniciar(CancellationToken token)
        {
            // Listens on loopback only, so nothing outside this machine can reach it.
            ISmtpServerOptions opciones = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(b => b.Endpoint(new IPEndPoint(IPAddress.Loopback, 25)))
                .Endpoint(b => b.Endpoint(new IPEndPoint(IPAddress.Loopback, 587)).Certificate(Certificado).AuthenticationRequired())
                .Build();
            SmtpServer.ComponentModel.ServiceProvider servicios = new SmtpServer.ComponentModel.ServiceProvider();
            servicios.Add((IMessageStore)this);
            servicios.Add((IUserAuthenticator)this);
            return new SmtpServer.SmtpServer(opciones, servicios).StartAsync(token);
        }

        public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken)
        {
            return Task.FromResult(user == usuario && password == clave);
        }

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            Correo correo = new Correo
            {
                De = transaction.From.User + "@" + transaction.From.Host,
                Para = transaction.To.Select(m => m.User + "@" + m.Host).ToArray(),
                Mensaje = Encoding.UTF8.GetString(buffer.ToArray())
            };
            Console.WriteLine("De: " + correo.De + "\r\nPara: " + string.Join(";", correo.Para) + "\r\n" + correo.Mensaje);
            Recibidos.Enqueue(correo);
            // Every message is accepted and kept in memory; unlike a real mail server, nothing is
            // relayed to the recipients.
            return Task.FromResult(SmtpResponse.Ok);
        }

        public static Task Main(string[] args)
        {
            Servidor servidor = new Servidor(args[0], args[1]);
            File.WriteAllText("smtpstub.pem", servidor.Certificado.ExportCertificatePem());
            Console.WriteLine("SmtpStub: localhost:25 sin TLS, localhost:587 con STARTTLS y login");
            return servidor.Iniciar(CancellationToken.None);
        }
    }
}
