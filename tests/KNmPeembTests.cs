using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KNmPeembBD;
using Xunit;
using Server = AppServer.AppServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives KNmPeemb as its COM caller does, against the stand-in server hosted on a loopback port.
/// </summary>
public class KNmPeembTests : IDisposable
{
    /// <summary>
    /// The text the tests expect in the COMException message after the server has lost the session.
    /// </summary>
    const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    readonly int port;
    ServiceHost host;
    readonly KNmPeemb lib = new KNmPeemb();
    object owner = "", dataOut;
    string error;
    int count;

    public KNmPeembTests()
    {
        // Port 0 makes the system pick a free port; the listener is stopped at once so the server
        // can bind it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        host = Server.Start(port, "ana", "secreta");
        lib.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        host.Abort();
    }

    int Login(string password)
    {
        return lib.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
    }

    /// <summary>Loses every session: the host is stopped and started again on the same port.</summary>
    void Restart(string password)
    {
        host.Abort();
        host = Server.Start(port, "ana", password);
    }

    /// <summary>
    /// back 1 is the newest log line and back 2 the one before it, for example the re-login that
    /// precedes a retried call.
    /// </summary>
    static string LastCall(int back = 1)
    {
        lock (Server.Log) return Server.Log[Server.Log.Count - back];
    }

    [Fact]
    public void LoginAcceptsTheRightPasswordRefusesAWrongOneAndReportsALostServer()
    {
        Assert.Equal(1, Login("mala"));
        Assert.Equal("Usuario o clave no válidos", error);
        Assert.Empty((object[])dataOut);

        Assert.Equal(0, Login("secreta"));
        Assert.Equal(new object[] { "ana" }, dataOut);

        // After the host is closed, the test expects ProgramLogin still to return 0, with dataOut
        // set to 0 and a non-empty error rather than an exception.
        host.Close();
        Assert.Equal(0, Login("secreta"));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void AppliedRecordsComeBackThroughTheProviderCalls()
    {
        Login("secreta");
        // The stub returns null; the test expects the caller to receive DBNull.Value instead.
        Assert.Equal(DBNull.Value, lib.AS_ApplyUpdates("clientes", new object[] { "uno", 2 }, 0, out count, ref owner));
        Assert.Equal(0, count);
        Assert.Contains("clientes", (object[])lib.AS_GetProviderNames());

        object parameters = 5;
        Assert.Equal(new object[] { "uno", 2 }, lib.AS_GetRecords("clientes", -1, out count, 0, null, ref parameters, ref owner));
        Assert.Equal(2, count);
        Assert.Equal("", parameters);
        // The trace shows the scalar 5 arrived at the server as {5}, a one-element array. The null
        // CommandText and the "" OwnerData both print as empty, because Text turns null into "".
        Assert.Equal("AS_GetRecords(clientes, -1, 0, , {5}, )", LastCall());
    }

    [Fact]
    public void ProviderCallsPassTheirDataThrough()
    {
        Login("secreta");
        object parameters = new object[] { 1, "a" };
        lib.AS_Execute("nomina", "UPDATE", ref parameters, ref owner);
        Assert.Equal(new object[] { 1, "a" }, lib.AS_GetParams("nomina", ref owner));
        // DBNull.Value sent as Data comes back as { "" }, so the test expects it to reach the
        // server as a one-element array.
        Assert.Equal(new object[] { "" }, lib.AS_DataRequest("nomina", DBNull.Value));
        Assert.Equal("fila", lib.AS_RowRequest("nomina", "fila", 1, ref owner));
    }

    [Fact]
    public void OtherCallsReachTheServerAndBringBackItsAnswer()
    {
        Login("secreta");
        // The server returns pDataIN.Length, so 1 shows the DBNull argument arrived as the
        // one-element array { "" }.
        Assert.Equal(1, lib.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
        Assert.Equal(0, lib.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "SELECT 1" }, dataOut);
        Assert.Equal("", error);
        lib.BuscarPathProgramaArreglo(new object[] { "NM001" }, "p", "A", "ana", out dataOut);
        Assert.Equal(new object[] { "NM001" }, dataOut);
        Assert.Equal("BuscarPathProgramaArreglo({NM001}, p, A, ana)", LastCall());
        Assert.Equal(2, lib.GenerarRMT(new object[] { 1, 2 }));
        lib.AsignaEmpresa(new object[] { "E1" });
        Assert.Equal("AsignaEmpresa({E1})", LastCall());
        lib.ActualizarSalidas("NM001");
        Assert.Equal("ActualizarSalidas(NM001)", LastCall());
        Assert.InRange(lib.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void LostSessionIsRebuiltWithTheStoredLoginAndTheCallRetried()
    {
        Login("secreta");
        lib.AS_ApplyUpdates("pedidos", new object[] { "p1" }, 0, out count, ref owner);
        Restart("secreta");
        object parameters = "";
        Assert.Equal(new object[] { "p1" }, lib.AS_GetRecords("pedidos", -1, out count, 0, "", ref parameters, ref owner));
        // The line before the retried AS_GetRecords must be a ProgramLogin carrying the
        // credentials given at the first login.
        Assert.Equal("ProgramLogin({ana, secreta})", LastCall(2));

        Restart("secreta");
        Assert.Equal(0, lib.EjecutarSQL(new object[] { "SELECT 2" }, out dataOut, out error));
        Assert.Equal(new object[] { "SELECT 2" }, dataOut);

        Restart("otra");
        // When the server now rejects the stored password, the re-login's error text becomes the
        // COMException message.
        COMException refused = Assert.Throws<COMException>(() => lib.EjecutarSQL(new object[] { "SELECT 3" }, out dataOut, out error));
        Assert.Equal("Usuario o clave no válidos", refused.Message);

        // Mono reports a lost session as a timeout; a timed-out delta may already be applied, so it
        // is reported and not sent again.
        Restart("secreta");
        // The exception type name is expected directly followed by the inactivity text, with no
        // separator.
        Assert.Matches(@"^System\.TimeoutException" + Inactivity + "$",
            Assert.Throws<COMException>(() => lib.AS_ApplyUpdates("pedidos", new object[] { "p2" }, 0, out count, ref owner)).Message);
    }

    [Fact]
    public void FailuresReachTheCallerAsComExceptions()
    {
        // Before any login the server's Call throws a FaultException, and its message is expected
        // unchanged in the COMException.
        Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => lib.GenerarRMT(new object[0])).Message);
        Login("secreta");
        object parameters = "";
        Assert.Equal("Proveedor no existe: nadie",
            Assert.Throws<COMException>(() => lib.AS_GetRecords("nadie", -1, out count, 0, "", ref parameters, ref owner)).Message);

        Restart("secreta");
        Assert.Matches(@"^System\.[\w.]+Exception" + Inactivity + "$",
            Assert.Throws<COMException>(() => lib.Generic(new object[] { 1 }, out dataOut)).Message);

        lib.Set_Appserver("localhost", port.ToString());
        Login("secreta");
        Restart("secreta");
        // After Set_Appserver and a fresh login, the expected message has two spaces between the
        // type name and the text, unlike the pattern above.
        Assert.Matches(@"^System\.[\w.]+Exception  " + Inactivity + "$",
            Assert.Throws<COMException>(() => lib.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void DisposeClosesTheChannelAndAbortsAFaultedOne()
    {
        Login("secreta");
        lib.Dispose();
        // After Dispose, calls are expected to fail with a COMException whose message names
        // ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => lib.GenerarRMT(new object[0])).Message);

        lib.Set_Appserver("localhost", port.ToString());
        // Mono's channel does not fault when its connection is lost, so the test faults it.
        ICommunicationObject channel = (ICommunicationObject)typeof(KNmPeemb).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lib);
        object proxy = RemotingServices.GetRealProxy(channel);
        object inner = proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
        typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(inner, null);
        Assert.Equal(CommunicationState.Faulted, channel.State);
        lib.Dispose();
        // Disposing a faulted channel is expected to abort it, which leaves it Closed.
        Assert.Equal(CommunicationState.Closed, channel.State);
    }
}
