/*
 * Each test gets its own instance, and so a fresh AppServerService host on a free loopback port
 * and a new KNmCescp pointed at it; Dispose aborts that host. The helpers assert success codes for
 * login and SQL, and RestartServer replaces the host on the same port so the client's session is
 * lost. The assertions check what the client hands back to a COM caller: packets decoded with
 * Text, DBNull for a null server result, and server faults or .NET exceptions as COMException
 * messages.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using KactusBridge;
using Xunit;

/// <summary>
/// Drives KNmCescp as a COM caller does, against the stand-in application server started in-process on
/// a free port of localhost. All tests share the stand-in's one database, so each uses its own tables.
/// </summary>
public class KNmCescpTests : IDisposable
{
    /// <summary>
    /// Text that the client appends to the TimeoutException type name when a call finds its session
    /// gone, as checked at the end of the last test.
    /// </summary>
    const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    readonly int port;
    ServiceHost host;
    readonly KNmCescp client = new KNmCescp();
    object dataOut, owner;
    string error;

    public KNmCescpTests()
    {
        // Port 0 makes the system pick a free port; the listener is stopped straight away so that
        // the host can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = AppServerService.Start(port);
        client.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        // Abort drops the host without waiting for sessions; the static SQLite connection in
        // AppServerService stays open, so tables outlive the host.
        host.Abort();
    }

    void Login(string user = "ana")
    {
        Assert.Equal(0, client.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error));
    }

    void Sql(params object[] sqlAndValues)
    {
        Assert.Equal(0, client.EjecutarSQL(sqlAndValues, out dataOut, out error));
    }

    void RestartServer()
    {
        // Every server session ends here, so the client's channel no longer has a logged-in
        // session; reopening on the same port lets a reconnect reach the new host.
        host.Abort();
        host = AppServerService.Start(port);
    }

    static string Text(object packet)
    {
        return Encoding.UTF8.GetString((byte[])packet);
    }

    [Fact]
    public void ProgramLoginAcceptsAUserAndPassesOnARefusal()
    {
        // An empty password makes the server return 1 with its message, and the client passes both
        // through.
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
        Assert.Equal("User and password are required", error);
        Login();
        Assert.Equal(new object[] { "ana" }, dataOut);
    }

    [Fact]
    public void EjecutarSqlReturnsRowsAndReportsBadSql()
    {
        Login();
        // The "?" binds "a", and each row comes back as one tab-joined string, so the row ('ab',
        // 2) becomes "ab\t2".
        Sql("SELECT ? || 'b', 2", "a");
        Assert.Equal(new object[] { "ab\t2" }, dataOut);
        Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void AppliedUpdatesComeBackFromGetRecords()
    {
        Login();
        Sql("CREATE TABLE T_APPLY (A TEXT, B TEXT)");
        int errors, recsOut;
        // The server returns null when no row fails, and the client turns that into DBNull.Value.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("T_APPLY", Encoding.UTF8.GetBytes("1\tuno\n2\tdos\n"), -1, out errors, ref owner));
        Assert.Equal(0, errors);

        object parameters = DBNull.Value;
        // The condition "? = ''" must hold for both rows, so DBNull.Value parameters reach the
        // server as an empty string.
        var packet = client.AS_GetRecords("T_APPLY", -1, out recsOut, 0, "SELECT * FROM T_APPLY WHERE ? = ''", ref parameters, ref owner);
        Assert.Equal("1\tuno\n2\tdos\n", Text(packet));
        Assert.Equal(2, recsOut);

        parameters = "2";
        packet = client.AS_GetRecords("T_APPLY", -1, out recsOut, 0, "SELECT B FROM T_APPLY WHERE A = ?", ref parameters, ref owner);
        Assert.Equal("dos\n", Text(packet));
        // After the call the client has set the ref parameters to an empty string.
        Assert.Equal("", parameters);
    }

    [Fact]
    public void AsExecuteRunsTheCommandWithItsParameter()
    {
        Login();
        Sql("CREATE TABLE T_EXECUTE (A TEXT)");
        object parameters = "x";
        client.AS_Execute("T_EXECUTE", "INSERT INTO T_EXECUTE VALUES (?)", ref parameters, ref owner);
        Sql("SELECT A FROM T_EXECUTE");
        Assert.Equal(new object[] { "x" }, dataOut);
    }

    [Fact]
    public void ProviderReadCallsAnswer()
    {
        Login();
        Sql("CREATE TABLE T_READ (A TEXT, B TEXT)");
        Sql("INSERT INTO T_READ VALUES ('1', 'uno'), ('2', 'dos')");
        Assert.Contains("T_READ", ((string)client.AS_GetProviderNames()).Split('\n'));
        Assert.Equal("A\tB", client.AS_GetParams("T_READ", ref owner));
        // RowRequest matches the first column against the row key, so "2" selects only "2\tdos".
        Assert.Equal("2\tdos\n", Text(client.AS_RowRequest("T_READ", "2", 0, ref owner)));
        Assert.Equal("a\tb", client.AS_DataRequest("T_READ", new object[] { "a", "b" }));
        Assert.Equal("", client.AS_DataRequest("T_READ", DBNull.Value));
    }

    [Fact]
    public void ApplicationCallsAnswer()
    {
        Login("salidas");
        // DBNull input reaches the server as one empty element, so the count is 1 and the echo is
        // [""].
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "A", "ana", out dataOut);
        Assert.Equal(new object[] { "NM001.exe /p", "NM002.exe /p" }, dataOut);
        Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        client.AsignaEmpresa(new object[] { "EMP9" });
        client.ActualizarSalidas("PROG9");
        Sql("SELECT * FROM SALIDAS WHERE USUARIO = ?", "salidas");
        Assert.Equal(new object[] { "salidas\tEMP9\tPROG9" }, dataOut);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        Login();
        client.Dispose();
        // After Dispose a call fails with a COMException whose message begins with the
        // ObjectDisposedException type name.
        var e = Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out dataOut));
        Assert.StartsWith("System.ObjectDisposedException", e.Message);
    }

    [Fact]
    public void ServerFaultsAndBadInputComeBackAsComException()
    {
        // Without a login, the server's FaultException text becomes the COMException message
        // unchanged.
        var fault = Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out dataOut));
        Assert.Equal("The session has not logged in: call ProgramLogin first", fault.Message);
        // A string where an array is expected raises InvalidCastException; its type name and two
        // spaces start the message.
        var cast = Assert.Throws<COMException>(() => client.BuscarPathProgramaArreglo("NM001", "", "", "", out dataOut));
        Assert.StartsWith("System.InvalidCastException  ", cast.Message);
    }

    [Fact]
    public void AfterAServerRestartReconnectingMembersLogInAgain()
    {
        // After the restart, EjecutarSQL and ActualizarSalidas work without a new Login, and the
        // SALIDAS row carries USUARIO "vuelve". The new session must therefore have logged in
        // again as that user.
        Login("vuelve");
        RestartServer();
        Sql("SELECT 1");
        Assert.Equal(new object[] { "1" }, dataOut);
        client.ActualizarSalidas("R");
        Sql("SELECT PROGRAMA FROM SALIDAS WHERE USUARIO = 'vuelve'");
        Assert.Equal(new object[] { "R" }, dataOut);

        RestartServer();
        object parameters = "";
        int recsOut;
        // AS_GetRecords reconnects in the same way; the empty provider name does no harm because
        // the command text replaces the default SELECT.
        Assert.Equal("1\n", Text(client.AS_GetRecords("", -1, out recsOut, 0, "SELECT 1", ref parameters, ref owner)));
    }

    [Fact]
    public void AfterAServerRestartOtherMembersReportTheLostConnection()
    {
        Login();
        RestartServer();
        // After a restart, ProgramLogin still returns 0 but gives 0 as dataOut and a non-empty
        // error, so the lost connection shows only in error.
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);

        // Set_Appserver reconnects the client, and after that Login succeeds again.
        client.Set_Appserver("localhost", port.ToString());
        Login();
        RestartServer();
        // Generic does not reconnect: it throws a COMException whose message is the
        // TimeoutException type name followed by the inactivity text.
        var e = Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out dataOut));
        Assert.Equal("System.TimeoutException" + Inactivity, e.Message);
    }
}
