/*
 * Sends one e-mail over SMTP for callers that reach it through COM, and reports the outcome as a
 * string. Each call builds a MailMessage and an SmtpClient, fills them from plain string
 * arguments, sends, then disposes both in a finally block, so no state carries over between calls.
 * Address and file lists are semicolon-separated. An empty return means success; otherwise the
 * return holds the exception message.
 */
using System;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Net;

namespace GalneTo.RS.SendMailNet
{
    /// <summary>
    /// AutoDual and the ProgId let COM clients create this class by name and call its public
    /// methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),
    ProgId("GalneTo.RS.SendMailNet.MailNet"),
    ComVisible(true)]
    public class MailNet
    {
        /// <summary>
        /// Sends with only a host set, so no credentials or SSL are applied and the port stays at
        /// the client's default. Any failure is caught and returned rather than thrown, including
        /// null arguments and malformed addresses.
        /// </summary>
        public string Enviar(string str_ServidorCorreo, string str_De, string str_Para, string str_Copia, string str_CopiaOculta, string str_Asunto, string str_Contenido, string str_Adjunto) {
            MailMessage enviar = new MailMessage();
            SmtpClient smtp = new SmtpClient();
            // This stays empty unless the catch block fills it, which is how callers tell success
            // from failure.
            string retorno = string.Empty;

            try
            {
                enviar.From = new MailAddress(str_De);
              
                if(str_Para.Length > 0){
                    foreach (string correo in str_Para.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        enviar.To.Add(correo);
                    }
                }

                if (str_Copia.Length > 0)
                {
                    foreach (string copia in str_Copia.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        enviar.CC.Add(copia);
                    }
                }

                if (str_CopiaOculta.Length > 0)
                {
                    foreach (string oculto in str_CopiaOculta.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        enviar.Bcc.Add(oculto);
                    }
                }

                enviar.Subject = str_Asunto;
                // The CRLF replacement must come first: with "a\r\nb", replacing "\n" first would
                // give "a\r<br/>b", which then becomes two breaks.
                enviar.Body = str_Contenido.Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>"); 
               
                // Here the whole string is one file path, unlike EnviarConPuerto, which splits it
                // on semicolons.
                if (str_Adjunto.Length > 0)
                {
                    enviar.Attachments.Add(new System.Net.Mail.Attachment(str_Adjunto));
                }
                
                // The body is marked as HTML so the inserted line breaks display as breaks.
                enviar.IsBodyHtml = true;
                
                smtp.Host = str_ServidorCorreo;
                smtp.Send(enviar);
                
            }
            catch (System.Exception ex)
            {
                // Only the message text is kept, so the exception type and stack trace do not
                // reach the caller.
                retorno = ex.Message;
            }
            finally
            {
                // Disposing the message also releases its attachments and their open files.
                enviar.Dispose();
                enviar = null;
                // Disposing the client closes its connection to the server.
                smtp.Dispose();
                smtp = null;
            }

            return retorno;
        }

        public string EnviarConPuerto(string str_ServidorCorreo, string str_Puerto, string str_Usuario, string str_Clave, string str_De, string str_Para, string str_Copia, string str_CopiaOculta, string str_Asunto, string str_Contenido, string str_Adjunto)
        {
            MailMessage enviar = new MailMessage();
            SmtpClient smtp = new SmtpClient();
            string retorno = string.Empty;

            try
            {
                // The sender's address is also used as its display name.
                enviar.From = new MailAddress(str_De, str_De);

                if (str_Para.Length > 0)
                {
                    foreach (string correo in str_Para.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        enviar.To.Add(correo);
                    }
                }

                if (str_Copia.Length > 0)
                {
                    foreach (string copia in str_Copia.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        enviar.CC.Add(copia);
                    }
                }

                if (str_CopiaOculta.Length > 0)
                {
                    foreach (string oculto in str_CopiaOculta.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        enviar.Bcc.Add(oculto);
                    }
                }

                enviar.Subject = str_Asunto;
                // A CRLF becomes one break, as does a lone "\n" or "\r".
                enviar.Body = str_Contenido.Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>");

                if (str_Adjunto.Length > 0)
                {
                    // Each non-empty path becomes its own attachment, so "a.pdf;b.pdf" attaches
                    // two files.
                    foreach (string archivo in str_Adjunto.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        enviar.Attachments.Add(new System.Net.Mail.Attachment(archivo));
                    }
                }

                enviar.IsBodyHtml = true;

                smtp.Host = str_ServidorCorreo;
                // A blank port keeps the default. Non-numeric text throws a FormatException, which
                // the catch block returns.
                if (str_Puerto.Trim().Length > 0)
                {
                    smtp.Port = Convert.ToInt32(str_Puerto);
                }
               
                // SSL is always enabled, so the server must accept a TLS connection on the chosen
                // port.
                smtp.UseDefaultCredentials =  false;
                smtp.EnableSsl=true;

                // Credentials are set only when a user name is given, so a blank user sends
                // without authentication.
                if (str_Usuario.Trim().Length>0)
                {
                    smtp.Credentials = new System.Net.NetworkCredential(str_Usuario, str_Clave);
                }
               
               smtp.Send(enviar);

            }
            catch (System.Exception ex)
            {
                retorno = ex.Message;
                // Adds the call's arguments to the message for diagnosis, with the password shown
                // only as asterisks.
                retorno = retorno + "\r\nServidor: " + str_ServidorCorreo + "\r\n Puerto: "+ str_Puerto +  "\r\n Usuario: " + str_Usuario + "\r\n Clave: ******\r\n De: "+ str_De + "\r\n Para: " + str_Para + "\r\n Copia: " + str_Copia + "\r\n CopiaOculta: " + str_CopiaOculta + "\r\n Adjunto: " + str_Adjunto;
            }
            finally
            {
                enviar.Dispose();
                enviar = null;
                smtp.Dispose();
                smtp = null;
            }
            return retorno;
        }
    }

}
