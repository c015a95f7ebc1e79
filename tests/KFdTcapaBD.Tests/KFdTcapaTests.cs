using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using KFdTcapaBD;
using KFdTcapaWCF;
using Xunit;

namespace KFdTcapaBD.Tests
{
    // Each test goes through KFdTcapa as the COM host does: Set_Appserver, ProgramLogin, then the call,
    // against the stand-in application server started in-process on a free loopback port.
    public class KFdTcapaTests : IDisposable
    {
        /// <summary>
        /// Built on port 0 so the system picks a free port, which Puerto then reports for
        /// Set_Appserver.
        /// </summary>
        private readonly ServidorTcp servidor;
        private readonly KFdTcapa kactus = new KFdTcapa();
        private object salida;
        private string error;
        private object owner = "";

        /// <summary>
        /// xUnit uses this constructor, whose 30 idle seconds are longer than any fact's pauses.
        /// The private one lets the inactivity fact build a fixture that times out after 1 second.
        /// </summary>
        public KFdTcapaTests() : this(30) { }

        private KFdTcapaTests(int segundosInactividad)
        {
            servidor = new ServidorTcp(0, "admin", "secreto", segundosInactividad);
            kactus.Set_Appserver("127.0.0.1:" + servidor.Puerto, "KFdTcapaWCF");
        }

        public void Dispose()
        {
            kactus.Dispose();
            servidor.Dispose();
        }

        private void Ingresar()
        {
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "admin", "secreto" }, out salida, out error));
        }

        private object[] Sql(string sql)
        {
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { sql }, out salida, out error));
            // Asserts code 0, so a failing statement fails the fact, and returns the rows, each an
            // object[].
            return (object[])salida;
        }

        [Fact]
        public void Set_Appserver_guarda_el_canal_y_AsignaEmpresa_queda_en_su_sesion()
        {
            Ingresar();
            kactus.AsignaEmpresa(new object[] { "EMP01" });
            kactus.ActualizarSalidas("KNomina");
            // The company set by AsignaEmpresa stays on the server session, so the row that
            // ActualizarSalidas inserts carries it; Single also checks that only one row exists.
            Assert.Equal("EMP01", Sql("select empresa from salidas").Cast<object[]>().Single()[0]);
        }

        [Fact]
        public void ProgramLogin_devuelve_la_respuesta_del_servidor()
        {
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "admin", "secreto" }, out salida, out error));
            Assert.Equal(new object[] { "admin" }, salida);
            Assert.Equal("", error);
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "admin", "otra" }, out salida, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            // Stopping the server and then pointing at the same port leaves nothing to connect to;
            // ProgramLogin is expected to return 1 with a message rather than throw.
            servidor.Dispose();
            kactus.Set_Appserver("127.0.0.1:" + servidor.Puerto, "KFdTcapaWCF");
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "admin", "secreto" }, out salida, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            Ingresar();
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_devuelve_las_filas_o_el_error_del_servidor()
        {
            Ingresar();
            Sql("create table nomina (id, nombre)");
            Sql("insert into nomina values (1, 'Ana'), (2, 'Luis')");
            // SQLite gives integers back as Int64, hence 2L.
            Assert.Equal(new object[] { new object[] { 2L, "Luis" } }, Sql("select * from nomina where id = 2"));
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "select * from no_existe" }, out salida, out error));
            Assert.Contains("no such table: no_existe", error);
        }

        [Fact]
        public void Generic_envia_los_datos_y_DBNull_como_cadena_vacia()
        {
            Ingresar();
            Assert.Equal(0, kactus.Generic(new object[] { 7, "x" }, out salida));
            Assert.Equal(new object[] { 7, "x" }, salida);
            // DBNull as pDataIN is expected to come back as a one-element array holding an empty
            // string.
            kactus.Generic(DBNull.Value, out salida);
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void ActualizarSalidas_queda_registrada_en_el_servidor()
        {
            Ingresar();
            kactus.ActualizarSalidas("KNomina");
            // Empresa was never assigned in this session, so that column is null.
            Assert.Equal(new object[] { new object[] { "admin", null, "KNomina" } }, Sql("select * from salidas"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_los_paths_del_servidor()
        {
            Ingresar();
            kactus.BuscarPathProgramaArreglo(new object[] { "KNomina" }, "", "A", "admin", out salida);
            Assert.Equal(new object[] { Path.Combine(Directory.GetCurrentDirectory(), "KNomina.exe") }, salida);
        }

        [Fact]
        public void GenerarRMT_devuelve_el_numero_del_servidor()
        {
            Ingresar();
            Assert.Equal(3, kactus.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AS_GetProviderNames_y_AS_GetParams_describen_las_tablas_del_servidor()
        {
            Ingresar();
            Sql("create table cargos (codigo, descripcion)");
            // salidas comes first because the server creates it when it starts, before this fact's
            // own table.
            Assert.Equal(new object[] { "salidas", "cargos" }, kactus.AS_GetProviderNames());
            Assert.Equal(new object[] { "codigo", "descripcion" }, kactus.AS_GetParams("cargos", ref owner));
        }

        [Fact]
        public void AS_GetRecords_devuelve_los_registros_y_su_cuenta()
        {
            Ingresar();
            Sql("create table cargos (codigo); insert into cargos values (1), (2), (3)");
            object parametros = DBNull.Value;
            int cuenta;
            // Count 2 stops after two of the three rows and RecsOut reports 2; a null CommandText
            // reads the whole provider table.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, kactus.AS_GetRecords("cargos", 2, out cuenta, 0, null, ref parametros, ref owner));
            Assert.Equal(2, cuenta);
            parametros = new object[] { 1 };
            // Count -1 means all rows, and the CommandText replaces the table read, giving one
            // row. The ref Params is expected back as an empty string.
            Assert.Single((object[])kactus.AS_GetRecords("cargos", -1, out cuenta, 0, "select * from cargos where codigo = 3", ref parametros, ref owner));
            Assert.Equal(1, cuenta);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_cuenta_los_errores_y_sin_errores_devuelve_DBNull()
        {
            Ingresar();
            Sql("create table cargos (codigo primary key, descripcion)");
            int errores;
            // With no failed row the server returns null, which the COM host is expected to
            // receive as DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("cargos", new object[] { new object[] { 1, "Jefe" } }, -1, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 1L, "Jefe" } }, Sql("select * from cargos"));
            // Key 1 already exists, so that row fails and its SQLite message is the only entry of
            // the returned array. Row 2 is still inserted, since each row is tried on its own.
            object paquete = kactus.AS_ApplyUpdates("cargos", new object[] { new object[] { 1, "Otro" }, new object[] { 2, "Auxiliar" } }, -1, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("UNIQUE constraint failed", (string)((object[])paquete).Single());
        }

        [Fact]
        public void AS_DataRequest_y_AS_RowRequest_devuelven_la_respuesta_del_servidor()
        {
            Ingresar();
            Assert.Equal(new object[] { 1, "a" }, kactus.AS_DataRequest("cargos", new object[] { 1, "a" }));
            Assert.Equal(new object[] { "" }, kactus.AS_DataRequest("cargos", DBNull.Value));
            Assert.Equal(new object[] { 5, "b" }, kactus.AS_RowRequest("cargos", new object[] { 5, "b" }, 1, ref owner));
        }

        [Fact]
        public void AS_Execute_ejecuta_el_comando_en_el_servidor()
        {
            Ingresar();
            object parametros = "";
            kactus.AS_Execute("cargos", "create table cargos (codigo); insert into cargos values (9)", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 9L } }, Sql("select * from cargos"));
        }

        [Fact]
        public void Las_faltas_del_servidor_llegan_como_COMException_con_su_texto()
        {
            // Before ProgramLogin the server faults every call, and that fault text is expected
            // inside the COMException message.
            Assert.Contains("La sesion no ha iniciado", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
            Ingresar();
            object parametros = "";
            Assert.Contains("no such table: nada", Assert.Throws<COMException>(() => kactus.AS_Execute("nada", "delete from nada", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            Ingresar();
            kactus.Dispose();
            // After Dispose, calls are expected to fail as a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void Tras_la_inactividad_reconecta_y_reintenta_o_avisa()
        {
            // A second fixture with a 1-second idle timeout; using disposes it, apart from the
            // fixture xUnit built for this fact.
            using (KFdTcapaTests prueba = new KFdTcapaTests(1))
                prueba.Reconectar();
        }

        private void Reconectar()
        {
            Ingresar();
            Sql("create table cargos (codigo)");
            // Sleeping 1.5 s passes the 1-second receive timeout, so the server aborts this
            // session.
            Thread.Sleep(1500);
            // Generic and BuscarFechaServidor are expected to report the idle timeout instead of
            // being retried.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kactus.Generic(new object[] { 1 }, out salida)).Message);
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
            int numero;
            // Each call runs after another 1.5 s pause, so each meets an aborted session and is
            // expected to reconnect and succeed. Data outlives sessions because all sessions share
            // the server's database.
            Func<object>[] llamadas =
            {
                () => kactus.AS_ApplyUpdates("cargos", new object[] { new object[] { 4 } }, -1, out numero, ref owner),
                () => { object p = ""; kactus.AS_GetRecords("cargos", -1, out numero, 0, "", ref p, ref owner); return numero; },
                () => Sql("select count(*) from cargos"),
                () => kactus.AS_DataRequest("cargos", new object[] { 2 }),
                () => kactus.AS_GetProviderNames(),
                () => kactus.AS_GetParams("cargos", ref owner),
                () => kactus.AS_RowRequest("cargos", new object[] { 3 }, 0, ref owner),
            };
            // Expected results by index: DBNull for the error-free insert of 4, one record from
            // AS_GetRecords, and a count(*) of 1 as 1L. Then come the echoed data and row, and
            // finally the table and column names.
            object[] esperados = { DBNull.Value, 1, new object[] { new object[] { 1L } }, new object[] { 2 }, new object[] { "salidas", "cargos" }, new object[] { "codigo" }, new object[] { 3 } };
            for (int i = 0; i < llamadas.Length; i++)
            {
                Thread.Sleep(1500);
                Assert.Equal(esperados[i], llamadas[i]());
            }
            Thread.Sleep(1500);
            // GenerarRMT after the idle timeout is expected to fail rather than be retried.
            Assert.Throws<COMException>(() => kactus.GenerarRMT(new object[] { 1 }));
            servidor.Dispose();
            // With the server stopped there is nothing to reconnect to, so the call is expected to
            // throw.
            Assert.Throws<COMException>(() => kactus.AS_GetProviderNames());
            kactus.Dispose();
        }
    }
}
