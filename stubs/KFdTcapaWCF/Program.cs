// Stand-in for the Kactus application server (KFdTcapaWCF), started as
// dotnet run --project stubs/KFdTcapaWCF -- <port> <user> <password> <idle seconds>
using System;
using System.Threading;

namespace KFdTcapaWCF
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServidorTcp servidor = new ServidorTcp(int.Parse(args[0]), args[1], args[2], int.Parse(args[3]));
            Console.WriteLine("KFdTcapaWCF escuchando en net.tcp://127.0.0.1:" + servidor.Puerto + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
