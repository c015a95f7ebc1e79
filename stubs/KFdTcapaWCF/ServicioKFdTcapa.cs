// Stand-in for the Kactus application server (KFdTcapaWCF): the operations of IKFdTcapaWCF for one
// session, each computed from what it was sent, on one in-memory SQLite database shared by all sessions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KFdTcapaBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KFdTcapaWCF
{
    public class ServicioKFdTcapa : IKFdTcapaWCF
    {
        private readonly SqliteConnection conexion;
        private readonly string usuarioValido;
        private readonly string claveValida;

        public string Usuario { get; private set; }
        public string Empresa { get; private set; }

        public ServicioKFdTcapa(SqliteConnection conexion, string usuarioValido, string claveValida)
        {
            this.conexion = conexion;
            this.usuarioValido = usuarioValido;
            this.claveValida = claveValida;
        }

        public static SqliteConnection CrearBaseDatos()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (SqliteCommand comando = new SqliteCommand("create table salidas (usuario, empresa, programa)", conexion)) comando.ExecuteNonQuery();
            return conexion;
        }

        // The rows of sql (at most maximo, all when maximo < 0), each an object[]; valores are its @p0, @p1...
        private object[] Consultar(string sql, int maximo, params object[] valores)
        {
            lock (conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, conexion))
                {
                    for (int i = 0; i < valores.Length; i++) comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        List<object> filas = new List<object>();
                        while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        return filas.ToArray();
                    }
                }
            }
        }

        private object[] Columna(string sql, params object[] valores)
        {
            return Consultar(sql, -1, valores).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try { Consultar("insert into " + ProviderName + " values (" + string.Join(", ", fila.Select((v, i) => "@p" + i)) + ")", -1, fila); }
                catch (SqliteException ex) { errores.Add(ex.Message); }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return Columna("select name from sqlite_master where type = 'table'");
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columna("select name from pragma_table_info(@p0)", ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, -1);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (usuarioValido.Equals(pDataIN[0]) && claveValida.Equals(pDataIN[1]))
            {
                Usuario = usuarioValido;
                pDataOUT = new object[] { Usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("insert into salidas values (@p0, @p1, @p2)", -1, Usuario, Empresa, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(Directory.GetCurrentDirectory(), p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
