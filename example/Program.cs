// Does a COM client's part (VB6's CreateObject("GalneTo.RS.SendMailNet.MailNet")): finds the class
// by its ProgId, creates it and calls Enviar (8 arguments) or EnviarConPuerto (11) by name.
using System;
using System.Reflection;

namespace Ejemplo
{
    public class Programa
    {
        public static int Main(string[] args)
        {
            if (args.Length != 8 && args.Length != 11)
            {
                Console.WriteLine("Enviar: servidor de para copia copiaOculta asunto contenido adjunto");
                Console.WriteLine("EnviarConPuerto: servidor puerto usuario clave de para copia copiaOculta asunto contenido adjuntos");
                return 1;
            }
            Type clase = Type.GetType("GalneTo.RS.SendMailNet.MailNet, GalneTo.RS.SendMailNet", true);
            object mail = Activator.CreateInstance(clase);
            string metodo = args.Length == 8 ? "Enviar" : "EnviarConPuerto";
            string retorno = (string)clase.InvokeMember(metodo, BindingFlags.InvokeMethod, null, mail, args);
            Console.WriteLine(retorno.Length == 0 ? "Enviado" : retorno);
            return 0;
        }
    }
}
