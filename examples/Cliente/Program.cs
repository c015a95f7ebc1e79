// Does the COM host's part (the Kactus Delphi client):
// dotnet run --project examples/Cliente -- <server:port> <service> <user> <password> [sql]
using System;
using KFdTcapaBD;

namespace Cliente
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KFdTcapa kactus = new KFdTcapa();
            kactus.Set_Appserver(args[0], args[1]);
            object salida;
            string error;
            // A return of 1 means the login failed, with the reason in error; the program then
            // stops with exit code 1.
            if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
            if (args.Length > 4)
            {
                // The optional fifth argument is run as SQL. A nonzero code prints the code and
                // error. A zero code leaves salida as rows, each printed with its columns joined,
                // e.g. {2, "Luis"} as "2 | Luis".
                int codigo = kactus.EjecutarSQL(new object[] { args[4] }, out salida, out error);
                if (codigo != 0) Console.WriteLine(codigo + " " + error);
                else foreach (object[] fila in (object[])salida) Console.WriteLine(string.Join(" | ", fila));
            }
            kactus.Dispose();
            return 0;
        }
    }
}
