// Example: the part of a desktop program that calls the COM class KNmCescpBD.KNmCescp.
// Usage: mono Example.exe HOST PORT USER PASSWORD
using System;
using System.Linq;
using System.Text;
using KactusBridge;

class Program
{
    /// <summary>
    /// Server results come back in three shapes. Byte arrays are data packets and are decoded as
    /// UTF-8. Object arrays are rendered element by element, recursively, and joined with " | ".
    /// Anything else goes through Convert.ToString, so a null result prints as an empty string.
    /// </summary>
    static string Show(object value)
    {
        if (value is byte[])
        {
            return Encoding.UTF8.GetString((byte[])value);
        }
        return value is object[] ? string.Join(" | ", ((object[])value).Select(Show)) : Convert.ToString(value);
    }

    static int Main(string[] args)
    {
        using (var server = new KNmCescp())
        {
            // owner and parameters go by ref into the AS_ calls, so they must be initialised
            // variables; dataOut and error are reused as the out targets of every call.
            object dataOut, owner = null, parameters = DBNull.Value;
            string error;
            int count;
            server.Set_Appserver(args[0], args[1]);
            // ProgramLogin must succeed first, because the server refuses the other calls of an
            // unlogged session; a result of 1 means refused, with the reason in error.
            if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
            {
                Console.WriteLine("Login refused: " + error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + Show(dataOut) + " " + error);
            server.AsignaEmpresa(new object[] { "EMPRESA1" });
            server.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS EJEMPLO (CODIGO TEXT, NOMBRE TEXT)" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL CREATE: " + Show(dataOut) + " " + error);
            server.EjecutarSQL(new object[] { "INSERT INTO EJEMPLO VALUES (?, ?)", "1", "Uno" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL INSERT: " + Show(dataOut) + " " + error);
            // The delta holds one row per line with its fields separated by tabs, so two rows are
            // inserted here; -1 sets no error limit, and count receives how many rows failed.
            var result = server.AS_ApplyUpdates("EJEMPLO", Encoding.UTF8.GetBytes("2\tDos\n3\tTres\n"), -1, out count, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + Show(result) + " errors " + count);
            // A Count of -1 asks for every row, and the empty command text makes the server read
            // the whole EJEMPLO provider.
            result = server.AS_GetRecords("EJEMPLO", -1, out count, 0, "", ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords (" + count + " rows):\n" + Show(result));
            Console.WriteLine("AS_GetProviderNames:\n" + Show(server.AS_GetProviderNames()));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            server.ActualizarSalidas("EJEMPLO");
            Console.WriteLine("ActualizarSalidas: done");
        }
        return 0;
    }
}
