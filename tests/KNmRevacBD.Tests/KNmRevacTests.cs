/*
 * Drives KNmRevac the way a Delphi client would, against the KNmRevacWCF server hosted in this
 * same process over net.tcp. A static host opens once on a free port for every test. The server
 * keeps one static in-memory SQLite database, so all hosts and sessions share the same tables. For
 * that reason each test creates a table with its own name, and shared tables such as SALIDAS are
 * filtered by user. Helpers create logged-in clients, seed a two-column table through
 * AS_ApplyUpdates and decode packets, which are UTF-8 text with rows split by newlines and fields
 * by tabs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using Midas;
using Xunit;

#endregion Using Directives
namespace KNmRevacBD.Tests
{
    // Cada prueba usa KNmRevac como un cliente Delphi, contra el servidor de reemplazo abierto en este proceso.
    public class KNmRevacTests : IDisposable
    {
        private static readonly int compartido = PuertoLibre();
        /// <summary>
        /// Opened once and never closed, so every test connects to this host unless it changes
        /// puerto.
        /// </summary>
        private static readonly ServiceHost host = KNmRevacWCF.KNmRevacWCF.Abrir(compartido);
        /// <summary>
        /// Per-instance port that Nuevo connects to; SesionPerdida_ReconectaOFalla points it at a
        /// host of its own.
        /// </summary>
        private int puerto = compartido;
        private readonly List<KNmRevac> clientes = new List<KNmRevac>();
        private object ownerData;
        private string txtError;

        private static int PuertoLibre()
        {
            // Binding to port 0 lets the operating system choose an unused loopback port, which is
            // read back and released so ServiceHost can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int libre = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return libre;
        }

        /// <summary>
        /// Creates a client without logging in and records it, so Dispose closes it when xUnit
        /// disposes the per-test instance.
        /// </summary>
        private KNmRevac Nuevo()
        {
            KNmRevac kactus = new KNmRevac();
            kactus.Set_Appserver("localhost", puerto.ToString());
            clientes.Add(kactus);
            return kactus;
        }

        private KNmRevac Conectar(object[] login)
        {
            KNmRevac kactus = Nuevo();
            object dataOut;
            string error;
            Assert.Equal(0, kactus.ProgramLogin(login, out dataOut, out error));
            return kactus;
        }

        /// <summary>
        /// Logs in as ana, creates a two-column table and inserts the given packet; an empty string
        /// inserts no rows.
        /// </summary>
        private KNmRevac ConTabla(string tabla, string filas)
        {
            KNmRevac kactus = Conectar(new object[] { "ana", "clave" });
            kactus.GenerarRMT(new object[] { "CREATE TABLE " + tabla + " (CODIGO, NOMBRE)" });
            int errores;
            ((IAppServer)kactus).AS_ApplyUpdates(tabla, Encoding.UTF8.GetBytes(filas), -1, out errores, ref ownerData);
            return kactus;
        }

        /// <summary>
        /// Asserts that EjecutarSQL returned 0; each element of the returned array is one row as
        /// object[].
        /// </summary>
        private object[] Consultar(KNmRevac kactus, params object[] dataIn)
        {
            object dataOut;
            Assert.Equal(0, kactus.EjecutarSQL(dataIn, out dataOut, out txtError));
            return (object[])dataOut;
        }

        private static string Texto(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete);
        }

        public void Dispose()
        {
            clientes.ForEach(c => c.Dispose());
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioOElError()
        {
            KNmRevac kactus = Nuevo();
            object dataOut;
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out txtError));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            // An empty key makes the login return 1 with the server's message.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out dataOut, out txtError));
            Assert.Equal("Usuario o clave vacíos", txtError);
        }

        [Fact]
        public void AS_GetRecords_FiltraYLimita()
        {
            IAppServer kactus = ConTabla("LECTURA", "1\tAna\n2\tLuis\n3\tEva");
            int registros;
            object paramsData = DBNull.Value;
            // A null and an empty CommandText both read the whole table; Count -1 keeps all rows
            // and Count 1 keeps only the first.
            Assert.Equal("1\tAna\n2\tLuis\n3\tEva", Texto(kactus.AS_GetRecords("LECTURA", -1, out registros, 0, null, ref paramsData, ref ownerData)));
            Assert.Equal(3, registros);
            Assert.Equal("1\tAna", Texto(kactus.AS_GetRecords("LECTURA", 1, out registros, 0, "", ref paramsData, ref ownerData)));
            // The array's values bind in order to the ? placeholders of CommandText.
            paramsData = new object[] { "Luis" };
            Assert.Equal("2\tLuis", Texto(kactus.AS_GetRecords("LECTURA", -1, out registros, 0, "SELECT * FROM LECTURA WHERE NOMBRE = ?", ref paramsData, ref ownerData)));
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaYCuentaErrores()
        {
            IAppServer kactus = ConTabla("CAMBIOS", "");
            int errores;
            // When no row fails, the test expects DBNull.Value, not null.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("CAMBIOS", Encoding.UTF8.GetBytes("1\tAna\n2\tLuis"), -1, out errores, ref ownerData));
            Assert.Equal(0, errores);
            // Eva is inserted, but the row with code 4 has three fields for two columns, so its
            // INSERT fails. That gives one error and leaves codes 1, 2 and 3.
            Assert.NotEqual(DBNull.Value, kactus.AS_ApplyUpdates("CAMBIOS", Encoding.UTF8.GetBytes("3\tEva\n4\tSobra\tx"), -1, out errores, ref ownerData));
            Assert.Equal(1, errores);
            Assert.Equal(3, Consultar((KNmRevac)kactus, "SELECT * FROM CAMBIOS").Length);
        }

        [Fact]
        public void AS_GetProviderNames_ListaLasTablas()
        {
            IAppServer kactus = ConTabla("PROVEEDOR", "");
            // Provider names arrive as one comma-separated string of table names.
            Assert.Contains("PROVEEDOR", ((string)kactus.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            IAppServer kactus = ConTabla("PARAMETROS", "");
            // Column names come back as a single packet row.
            Assert.Equal("CODIGO\tNOMBRE", Texto(kactus.AS_GetParams("PARAMETROS", ref ownerData)));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            IAppServer kactus = ConTabla("DETALLE", "1\tAna\n2\tLuis");
            // Only the first field of the row packet is used as the key, so code 2 finds Luis even
            // though the name sent is X.
            Assert.Equal("2\tLuis", Texto(kactus.AS_RowRequest("DETALLE", Encoding.UTF8.GetBytes("2\tX"), 0, ref ownerData)));
        }

        [Fact]
        public void AS_DataRequest_BuscaLasClavesYAceptaDBNull()
        {
            IAppServer kactus = ConTabla("PEDIDO", "1\tAna\n2\tLuis\n3\tEva");
            ((KNmRevac)kactus).GenerarRMT(new object[] { "INSERT INTO PEDIDO VALUES ('', 'Nadie')" });
            Assert.Equal("1\tAna\n3\tEva", Texto(kactus.AS_DataRequest("PEDIDO", new object[] { "1", "3" })));
            // DBNull.Value as the key is expected to match that empty code, so the packet starts
            // with an empty field and a tab.
            Assert.Equal("\tNadie", Texto(kactus.AS_DataRequest("PEDIDO", DBNull.Value)));
        }

        [Fact]
        public void AS_Execute_DevuelveFilasCambiadas()
        {
            IAppServer kactus = ConTabla("EJECUTA", "1\tAna\n2\tLuis\n3\tEva");
            // Nuevo binds the name and 2 binds the lower bound, so codes 2 and 3 change, and
            // AS_Execute puts the count 2 into ownerData.
            object paramsData = Encoding.UTF8.GetBytes("Nuevo\t2");
            kactus.AS_Execute("EJECUTA", "UPDATE EJECUTA SET NOMBRE = ? WHERE CODIGO >= ?", ref paramsData, ref ownerData);
            Assert.Equal(2, ownerData);
        }

        [Fact]
        public void Generic_LlevaUsuarioYEmpresa()
        {
            KNmRevac kactus = Conectar(new object[] { "ana", "clave" });
            kactus.AsignaEmpresa(new object[] { "KACTUS" });
            object dataOut;
            // Generic returns the argument count and echoes the arguments after the session's user
            // and company.
            Assert.Equal(2, kactus.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "ana", "KACTUS", "a", 7 }, (object[])dataOut);
            // DBNull.Value is expected to act as a single empty-string argument: count 1, and an
            // empty third element.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out dataOut));
            Assert.Equal("", ((object[])dataOut)[2]);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFecha()
        {
            // Client and server share this process's clock, so a one-minute window covers call
            // latency.
            Assert.InRange(Conectar(new object[] { "ana", "clave" }).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalida()
        {
            KNmRevac kactus = Conectar(new object[] { "luis", "clave" });
            kactus.ActualizarSalidas("NOMINA");
            // SALIDAS is shared by all tests, so only rows for luis are read; no other test logs
            // in as luis, and Single requires exactly one row.
            object[] fila = (object[])Consultar(kactus, "SELECT COD_PROG, USUARIO FROM SALIDAS WHERE USUARIO = ?", "luis").Single();
            Assert.Equal(new object[] { "NOMINA", "luis" }, fila);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutas()
        {
            KNmRevac kactus = Conectar(new object[] { "ana", "clave" });
            kactus.GenerarRMT(new object[] { "INSERT INTO PROGRAMAS VALUES (?, ?)", "NM", "/kactus/nm.exe" });
            object dataOut;
            kactus.BuscarPathProgramaArreglo(new object[] { "NM", "XX" }, "-a", "U", "ana", out dataOut);
            // A known code gives its path followed by a space and the parameters; an unknown code
            // gives an empty string.
            Assert.Equal(new object[] { "/kactus/nm.exe -a", "" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_DevuelveFilasCambiadas()
        {
            KNmRevac kactus = ConTabla("RMT", "1\tAna\n2\tLuis");
            // With no WHERE clause, both rows change.
            Assert.Equal(2, kactus.GenerarRMT(new object[] { "UPDATE RMT SET NOMBRE = ?", "X" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            KNmRevac kactus = ConTabla("CONSULTA", "1\tAna\n2\tLuis");
            Assert.Equal(new object[] { "Luis" }, (object[])Consultar(kactus, "SELECT NOMBRE FROM CONSULTA WHERE CODIGO = ?", "2").Single());
            object dataOut;
            // An unknown table makes EjecutarSQL return 1 with SQLite's message and an empty row
            // array.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out dataOut, out txtError));
            Assert.Contains("no such table", txtError);
            Assert.Empty((object[])dataOut);
        }

        [Fact]
        public void EjecutaDelete_DevuelveFilasBorradas()
        {
            KNmRevac kactus = ConTabla("BORRADO", "1\tAna\n2\tLuis\n3\tEva");
            object dataOut;
            // The codes other than 1 are 2 and 3, so two rows are deleted, and that count is the
            // only element of dataOut.
            Assert.Equal(0, kactus.EjecutaDelete(new object[] { "DELETE FROM BORRADO WHERE CODIGO <> ?", "1" }, out dataOut, out txtError));
            Assert.Equal(new object[] { 2 }, (object[])dataOut);
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMException()
        {
            IAppServer kactus = Conectar(new object[] { "ana", "clave" });
            int registros;
            object paramsData = DBNull.Value;
            // A failure on the server during an IAppServer call is expected to reach the client as
            // a COMException carrying the SQLite message.
            COMException ex = Assert.Throws<COMException>(() => kactus.AS_GetRecords("NINGUNA", -1, out registros, 0, "", ref paramsData, ref ownerData));
            Assert.Contains("no such table: NINGUNA", ex.Message);
        }

        [Fact]
        public void SesionPerdida_ReconectaOFalla()
        {
            // Assigning puerto makes every client below connect to this test's own host, which can
            // be closed without touching the shared one.
            ServiceHost propio = KNmRevacWCF.KNmRevacWCF.Abrir(puerto = PuertoLibre());
            IAppServer lectura = ConTabla("SESION", "1\tAna");
            IAppServer cambios = Conectar(new object[] { "ana", "clave" });
            KNmRevac consulta = Conectar(new object[] { "ana", "clave" });
            object[] login = new object[] { "ana", "clave" };
            IAppServer sinClave = Conectar(login);
            // The array used for this client's login is changed after it, so a later login that
            // reuses the array sends an empty key.
            login[1] = "";
            KNmRevac generico = Conectar(new object[] { "ana", "clave" });
            // Closing the host and reopening it on the same port drops every session, but the
            // static database still holds SESION and its row.
            propio.Close();
            KNmRevacWCF.KNmRevacWCF.Abrir(puerto);

            int registros, errores;
            object paramsData = DBNull.Value;
            // lectura, cambios and consulta are expected to reconnect and succeed, so after Luis
            // is inserted the table holds two rows.
            Assert.Equal("1\tAna", Texto(lectura.AS_GetRecords("SESION", -1, out registros, 0, "", ref paramsData, ref ownerData)));
            Assert.Equal(DBNull.Value, cambios.AS_ApplyUpdates("SESION", Encoding.UTF8.GetBytes("2\tLuis"), -1, out errores, ref ownerData));
            Assert.Equal(2, Consultar(consulta, "SELECT * FROM SESION").Length);
            // The login repeated on reconnect uses the changed array, so it fails with the
            // server's login message.
            COMException ex = Assert.Throws<COMException>(() => sinClave.AS_GetRecords("SESION", -1, out registros, 0, "", ref paramsData, ref ownerData));
            Assert.Equal("Usuario o clave vacíos", ex.Message);
            object dataOut;
            // Generic is expected to fail with the inactivity message instead of reconnecting.
            ex = Assert.Throws<COMException>(() => generico.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmRevac kactus = Conectar(new object[] { "ana", "clave" });
            kactus.Dispose();
            // After Dispose, any call is expected to throw COMException.
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
