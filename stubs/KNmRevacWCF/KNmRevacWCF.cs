// Stand-in for the Kactus application server: it implements IKNmRevacWCF over one in-memory SQLite
// database shared by all sessions; a provider is a table. A data packet is a byte[] of UTF-8 text,
// one row a line, fields separated by tabs.
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using KNmRevacBD.ServiceReference;
using Mono.Data.Sqlite;

#endregion Using Directives
namespace KNmRevacWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRevacWCF : IKNmRevacWCF
    {
        private static readonly SqliteConnection conexion = CrearBaseDatos();
        private string usuario;
        private string empresa;

        #region Host
        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmRevacWCF));
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 100, MaxConcurrentInstances = 100 });
            host.AddServiceEndpoint(typeof(IKNmRevacWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + puerto + "/KNmRevacWCF");
            host.Open();
            return host;
        }
        #endregion Host

        #region Base de datos
        private static SqliteConnection CrearBaseDatos()
        {
            SqliteConnection cn = new SqliteConnection("Data Source=:memory:");
            cn.Open();
            new SqliteCommand("CREATE TABLE PROGRAMAS (COD_PROG, PATH); CREATE TABLE SALIDAS (COD_PROG, USUARIO, FECHA)", cn).ExecuteNonQuery();
            return cn;
        }

        private static SqliteCommand Comando(string sql, IEnumerable<object> parametros)
        {
            SqliteCommand cmd = new SqliteCommand(sql, conexion);
            foreach (object valor in parametros)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = valor });
            }
            return cmd;
        }

        private static List<object[]> Consultar(string sql, IEnumerable<object> parametros)
        {
            List<object[]> filas = new List<object[]>();
            using (SqliteDataReader lector = Comando(sql, parametros).ExecuteReader())
            {
                while (lector.Read())
                {
                    object[] fila = new object[lector.FieldCount];
                    lector.GetValues(fila);
                    filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                }
            }
            return filas;
        }

        private static byte[] Paquete(IEnumerable<object[]> filas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", filas.Select(f => string.Join("\t", f))));
        }

        private static string[][] Filas(object paquete)
        {
            string texto = paquete == null ? "" : Encoding.UTF8.GetString((byte[])paquete);
            return texto.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).ToArray();
        }

        private static byte[] Buscar(string ProviderName, IEnumerable<object> claves)
        {
            return Paquete(Consultar("SELECT * FROM " + ProviderName, new object[0]).Where(f => claves.Any(c => Convert.ToString(c) == Convert.ToString(f[0]))));
        }

        private static int Responder(Func<object[]> consulta, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = consulta();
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
        #endregion Base de datos

        #region Implementation IAppServer
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object[]> errores = new List<object[]>();
            foreach (string[] fila in Filas(Delta))
            {
                try
                {
                    Comando("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select(c => "?")) + ")", fila).ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    errores.Add(new object[] { ex.Message });
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : Paquete(errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> filas = CommandText.Length == 0 ? Consultar("SELECT * FROM " + ProviderName, new object[0]) : Consultar(CommandText, Params);
            if (Count != -1)
            {
                filas = filas.Take(Count).ToList();
            }
            RecsOut = filas.Count;
            return Paquete(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Buscar(ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Consultar("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]).Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            using (SqliteDataReader lector = Comando("SELECT * FROM " + ProviderName, new object[0]).ExecuteReader())
            {
                return Paquete(new[] { Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray() });
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Buscar(ProviderName, Filas(Row)[0].Take(1));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Comando(CommandText, Filas(Params).SelectMany(f => f)).ExecuteNonQuery();
        }
        #endregion Implementation IAppServer

        #region Implementation IKNmRevacWCF
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length < 2 || pDataIN.Take(2).Any(v => string.IsNullOrEmpty(Convert.ToString(v))))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Comando("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { pStCodProg, usuario, DateTime.Now }).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            string sufijo = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(p => (object)Consultar("SELECT PATH FROM PROGRAMAS WHERE COD_PROG = ?", new[] { p }).Select(f => f[0] + sufijo).DefaultIfEmpty("").First()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Comando((string)pDataIN[0], pDataIN.Skip(1)).ExecuteNonQuery();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Responder(() => Consultar((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>(), out pDataOUT, out pStError);
        }

        public int EjecutaDelete(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Responder(() => new object[] { Comando((string)pDataIn[0], pDataIn.Skip(1)).ExecuteNonQuery() }, out pDataOut, out pStError);
        }
        #endregion Implementation IKNmRevacWCF
    }
}
