// Stand-in for the Kactus application server (KFdTcapaWCF): listens on 127.0.0.1 and speaks net.tcp
// (SecurityMode.None, one connection = one session) to the WCF client of KFdTcapaBD.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KFdTcapaBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KFdTcapaWCF
{
    public class ServidorTcp : IDisposable
    {
        private const string Ns = "http://kactus";
        private readonly TcpListener listener;
        private readonly SqliteConnection conexion = ServicioKFdTcapa.CrearBaseDatos();
        private readonly string usuario;
        private readonly string clave;
        private readonly int segundosInactividad;

        public int Puerto { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public ServidorTcp(int puerto, string usuario, string clave, int segundosInactividad)
        {
            this.usuario = usuario;
            this.clave = clave;
            this.segundosInactividad = segundosInactividad;
            listener = new TcpListener(IPAddress.Loopback, puerto);
            listener.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        // One connection is one session: its own encoder and its own ServicioKFdTcapa.
        private void Atender(TcpClient cliente)
        {
            using (cliente)
            {
                cliente.NoDelay = true;
                cliente.ReceiveTimeout = segundosInactividad * 1000;
                Stream flujo = cliente.GetStream();
                MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                ServicioKFdTcapa servicio = new ServicioKFdTcapa(conexion, usuario, clave);
                try
                {
                    while (true)
                    {
                        switch (flujo.ReadByte())
                        {
                            // Version, mode, via and known-encoding preamble records are read and
                            // dropped without checks, so any via path is served, whereas a WCF
                            // net.tcp host answers an unknown via with a framing fault.
                            case 0x00: LeerBytes(flujo, 2); break;
                            case 0x01: case 0x03: flujo.ReadByte(); break;
                            case 0x02: LeerBytes(flujo, LeerTamano(flujo)); break;
                            case 0x0C: flujo.WriteByte(0x0B); break;
                            case 0x06:
                                Message peticion = codificador.ReadMessage(new ArraySegment<byte>(LeerBytes(flujo, LeerTamano(flujo))), buffers);
                                ArraySegment<byte> respuesta = codificador.WriteMessage(Despachar(servicio, peticion), int.MaxValue, buffers);
                                flujo.WriteByte(0x06);
                                for (int n = respuesta.Count; ; n >>= 7)
                                {
                                    if (n < 0x80) { flujo.WriteByte((byte)n); break; }
                                    flujo.WriteByte((byte)(n | 0x80));
                                }
                                flujo.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                                break;
                            case 0x07: flujo.WriteByte(0x07); return;
                            default: return;
                        }
                    }
                }
                catch (IOException) { cliente.Client.Close(0); } // silent past the idle seconds, or gone: the session is aborted
            }
        }

        private static int LeerTamano(Stream flujo)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int dato = LeerBytes(flujo, 1)[0];
                tamano |= (dato & 0x7F) << desplazamiento;
                if (dato < 0x80) return tamano;
            }
        }

        private static byte[] LeerBytes(Stream flujo, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            flujo.ReadExactly(datos);
            return datos;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        private Message Despachar(ServicioKFdTcapa servicio, Message peticion)
        {
            MethodInfo metodo = typeof(IKFdTcapaWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement(metodo.Name, Ns);
            foreach (ParameterInfo parametro in parametros.Where(p => !p.IsOut))
                valores[parametro.Position] = Serializador(parametro.ParameterType, parametro.Name).ReadObject(lector);
            Console.WriteLine(metodo.Name + " usuario=" + servicio.Usuario + " empresa=" + servicio.Empresa + " " + Texto(parametros.Where(p => !p.IsOut).Select(p => valores[p.Position]).ToArray()));
            Message respuesta;
            try
            {
                if (metodo.Name != "ProgramLogin" && servicio.Usuario == null) throw new InvalidOperationException("La sesion no ha iniciado: ejecute ProgramLogin");
                object resultado = metodo.Invoke(servicio, valores);
                respuesta = Message.CreateMessage(peticion.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(metodo, resultado, valores));
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException) ex = ex.InnerException;
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Receiver"), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        // <{Op}Response>: <{Op}Result> when not void, then each out and ref parameter by its name.
        private class Cuerpo : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] valores;

            public Cuerpo(MethodInfo metodo, object resultado, object[] valores) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.valores = valores;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void)) Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                foreach (ParameterInfo parametro in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializador(parametro.ParameterType, parametro.Name).WriteObject(escritor, valores[parametro.Position]);
                escritor.WriteEndElement();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            conexion.Dispose();
        }
    }
}
