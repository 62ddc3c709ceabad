// Hace la parte del cliente Delphi: se conecta, hace login, elige la empresa
// y ejecuta con EjecutarSQL cada linea de la entrada estandar.
// Uso: Cliente.exe <servidor> <puerto> <usuario> <clave> [empresa]
using System;
using KNmRcondBD;

namespace Cliente
{
    class Program
    {
        static int Main(string[] args)
        {
            var cliente = new KNmRcond();
            try
            {
                // Arguments are servidor, puerto, usuario, clave and an optional empresa. Fewer
                // than four throws IndexOutOfRangeException.
                cliente.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // Returns 1 when the login is refused or the connection fails, with the reason in
                // error.
                if (cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                if (args.Length > 4)
                    cliente.AsignaEmpresa(new object[] { args[4] });
                Console.WriteLine(cliente.BuscarFechaServidor());
                string linea;
                while ((linea = Console.ReadLine()) != null)
                {
                    if (cliente.EjecutarSQL(new object[] { linea }, out datos, out error) == 1)
                        Console.WriteLine(error);
                    else
                        foreach (var valor in (object[])datos)
                            Console.WriteLine(valor);
                }
                return 0;
            }
            finally
            {
                // Closes or aborts the channel on every exit, including after a failed login.
                cliente.Dispose();
            }
        }
    }
}
