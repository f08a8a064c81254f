// Stand-in for the application server that KNmCescp talks to, which can't be had here. It hosts
// ServiceReference.IAppServerService over net.tcp, one instance per session, on one in-memory SQLite
// database shared by all sessions. A provider is a table; a data packet is UTF-8 text, a row a line,
// its fields separated by tabs. Start: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KactusBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        static readonly SqliteConnection db = Open();
        string user;
        string company;

        static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            new SqliteCommand("CREATE TABLE SALIDAS (USUARIO TEXT, EMPRESA TEXT, PROGRAMA TEXT)", connection).ExecuteNonQuery();
            return connection;
        }

        public static ServiceHost Start(int port)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(), "net.tcp://localhost:" + port + "/KNmCescpWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            using (Start(int.Parse(args[0])))
            {
                Console.WriteLine("AppServer stand-in listening on net.tcp://localhost:" + args[0] + "/KNmCescpWCF (Enter stops it)");
                // With no console input (started in the background) it runs until the process ends.
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }

        void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("The session has not logged in: call ProgramLogin first");
            }
        }

        T Run<T>(string sql, object[] values, Func<SqliteCommand, T> action)
        {
            CheckLogin();
            lock (db)
            {
                using (var command = new SqliteCommand(sql, db))
                {
                    foreach (var value in values ?? new object[0])
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    }
                    return action(command);
                }
            }
        }

        static List<string> Lines(IDataReader reader, int count)
        {
            var lines = new List<string>();
            while ((count < 0 || lines.Count < count) && reader.Read())
            {
                lines.Add(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
            }
            return lines;
        }

        static byte[] Packet(IEnumerable<string> lines)
        {
            return Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => line + "\n")));
        }

        List<string> Query(string sql, object[] values, int count)
        {
            return Run(sql, values, command => { using (var reader = command.ExecuteReader()) return Lines(reader, count); });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "User and password are required";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), command =>
                {
                    using (var reader = command.ExecuteReader())
                    {
                        return reader.FieldCount == 0 ? new object[] { reader.RecordsAffected } : Lines(reader, -1).ToArray<object>();
                    }
                });
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var lines = Query(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params, Count);
            RecsOut = lines.Count;
            return Packet(lines);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errors = new List<string>();
            var rows = Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var row in rows.Select(line => line.Split('\t')))
            {
                if (MaxErrors >= 0 && errors.Count > MaxErrors)
                {
                    break;
                }
                try
                {
                    Run("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", row.Select(field => "?")) + ")", row, command => command.ExecuteNonQuery());
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Run(CommandText, Params == null || "".Equals(Params) ? null : new[] { Params }, command => command.ExecuteNonQuery());
        }

        public object AS_GetProviderNames()
        {
            return string.Join("\n", Query("SELECT name FROM sqlite_master WHERE type = 'table'", null, -1));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Run("SELECT * FROM " + ProviderName, null, command =>
            {
                using (var reader = command.ExecuteReader())
                {
                    return string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
                }
            });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Packet(Query("SELECT * FROM " + ProviderName, null, -1).Where(line => line.Split('\t')[0] == Convert.ToString(Row)));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return string.Join("\t", Data);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { user, company, pStCodProg }, command => command.ExecuteNonQuery());
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }
    }
}
