using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using SmtpStub;
using Xunit;

namespace GalneTo.RS.SendMailNet.Tests
{
    public class MailNetTests
    {
        /// <summary>
        /// Its credentials match those the tests pass to EnviarConPuerto, so the password "secreta"
        /// is refused at login.
        /// </summary>
        private static readonly Servidor servidor = new Servidor("usuario", "clave");

        // A static constructor, so that the server starts before the first test, not at its first read.
        static MailNetTests()
        {
            // The returned task is not awaited, so the constructor returns while the server goes
            // on listening.
            servidor.Iniciar(CancellationToken.None);
            // Trusts the stand-in's self-signed certificate and no other.
#pragma warning disable SYSLIB0014
            ServicePointManager.ServerCertificateValidationCallback = (o, certificado, cadena, errores) => certificado.GetCertHashString() == servidor.Certificado.GetCertHashString();
#pragma warning restore SYSLIB0014
        }

        // Found by the ProgId's name and called late-bound by method name, as a COM client does.
        private static dynamic Crear()
        {
            return Activator.CreateInstance(Type.GetType("GalneTo.RS.SendMailNet.MailNet, GalneTo.RS.SendMailNet", true));
        }

        private static string Archivo(string nombre)
        {
            // Relative to the current directory; the file's content is its own name, and an
            // existing file is overwritten.
            File.WriteAllText(nombre, nombre);
            return nombre;
        }

        private static Correo Recibido(string asunto)
        {
            // Single throws on zero or several matches, so each test uses its own subject. The
            // trailing CRLF keeps "Subject: Enviar" from matching a longer subject that starts the
            // same way.
            return servidor.Recibidos.Single(c => c.Mensaje.Contains("Subject: " + asunto + "\r\n"));
        }

        [Fact]
        public void Enviar_entrega_a_todos_los_destinatarios_con_el_adjunto()
        {
            string retorno = Crear().Enviar("localhost", "yo@ejemplo.org", "a@ejemplo.org;b@ejemplo.org", "c@ejemplo.org", "d@ejemplo.org", "Enviar", "uno\ndos", Archivo("adjunto.txt"));

            Assert.Equal("", retorno);
            Correo correo = Recibido("Enviar");
            // The envelope holds the To, Cc and Bcc addresses alike; they are sorted because
            // arrival order is not assumed.
            Assert.Equal(new[] { "a@ejemplo.org", "b@ejemplo.org", "c@ejemplo.org", "d@ejemplo.org" }, correo.Para.OrderBy(p => p));
            Assert.Contains("To: a@ejemplo.org, b@ejemplo.org\r\nCc: c@ejemplo.org\r\n", correo.Mensaje);
            // The Bcc address reaches the envelope but appears in no header.
            Assert.DoesNotContain("d@ejemplo.org", correo.Mensaje);
            // The newline in the content arrives as an HTML line break.
            Assert.Contains("uno<br/>dos", correo.Mensaje);
            Assert.Contains("name=adjunto.txt", correo.Mensaje);
        }

        [Fact]
        public void EnviarConPuerto_entrega_con_login_y_dos_adjuntos()
        {
            // The port is passed as text, and attachment paths are joined with ";".
            string retorno = Crear().EnviarConPuerto("localhost", "587", "usuario", "clave", "yo@ejemplo.org", "a@ejemplo.org", "", "", "ConPuerto", "hola", Archivo("uno.txt") + ";" + Archivo("dos.txt"));

            Assert.Equal("", retorno);
            string mensaje = Recibido("ConPuerto").Mensaje;
            Assert.Contains("name=uno.txt", mensaje);
            Assert.Contains("name=dos.txt", mensaje);
        }

        [Fact]
        public void EnviarConPuerto_devuelve_el_error_con_las_entradas_y_la_clave_oculta()
        {
            dynamic mail = Crear();

            string rechazado = mail.EnviarConPuerto("localhost", "587", "usuario", "secreta", "yo@ejemplo.org", "a@ejemplo.org", "", "", "Rechazado", "hola", "");
            // The error text is followed by the inputs, with the password masked.
            Assert.Contains("authentication required\r\nServidor: localhost\r\n Puerto: 587\r\n Usuario: usuario\r\n Clave: ******\r\n", rechazado);
            Assert.DoesNotContain("secreta", rechazado);

            string puerto = mail.EnviarConPuerto("localhost", "veinticinco", "", "", "yo@ejemplo.org", "a@ejemplo.org", "", "", "Puerto", "hola", "");
            // A port that is not a number gives the parse error as the return value.
            Assert.Contains("not in a correct format", puerto);

            string sinTls = mail.EnviarConPuerto("localhost", "25", "", "", "yo@ejemplo.org", "a@ejemplo.org", "", "", "SinTls", "hola", "");
            Assert.StartsWith("Server does not support secure connections.", sinTls);
        }

        [Fact]
        public void Enviar_devuelve_el_error_como_texto()
        {
            dynamic mail = Crear();

            Assert.StartsWith("The value cannot be an empty string.", mail.Enviar("localhost", "", "a@ejemplo.org", "", "", "SinRemitente", "hola", ""));
            // The expected text comes from the runtime itself, so the check holds in any UI
            // language.
            Assert.Equal(new NullReferenceException().Message, mail.Enviar("localhost", "yo@ejemplo.org", null, "", "", "Nulo", "hola", ""));
        }
    }
}
