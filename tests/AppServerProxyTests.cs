using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace AppServerClient.Tests
{
    /// <summary>
    /// Each test starts the stand-in server on a free port and drives a real AppServerProxy
    /// against it, as a caller does.
    /// </summary>
    public class AppServerProxyTests : IDisposable
    {
        /// <summary>
        /// Timeout and drop tests expect the exception message to be the exception type's full name
        /// followed directly by this text.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly StringWriter log = new StringWriter();
        /// <summary>
        /// Not readonly because Restart replaces it; Dispose stops whichever host is current.
        /// </summary>
        private AppServerHost host;
        private readonly AppServerProxy proxy = new AppServerProxy();

        public AppServerProxyTests()
        {
            // Port 0 takes a free port, and host.Port then gives the one chosen.
            // ProviderData_ComesBackFromTheProvider expects these two providers, joined as
            // "Clientes,Pedidos".
            host = new AppServerHost(0, new[] { "Clientes", "Pedidos" }, log);
            proxy.Set_Appserver("net.tcp://127.0.0.1:" + host.Port + "/", "KNmCgrexWCF");
        }

        public void Dispose()
        {
            proxy.Dispose();
            host.Stop();
        }

        private int Login(string user)
        {
            object dataOut;
            string error;
            return proxy.ProgramLogin(new object[] { user, "secreto" }, out dataOut, out error);
        }

        /// <summary>
        /// Stops the server, as one going down does, and starts a new one on the same port.
        /// </summary>
        private StringWriter Restart()
        {
            // Resets every open connection, so the proxy's channel is broken before the new host
            // exists.
            host.Stop();
            StringWriter newLog = new StringWriter();
            // The port is read from the old host before the field is replaced. The new host has
            // only "Clientes" and a fresh log, so newLog shows only calls made after the restart.
            host = new AppServerHost(host.Port, new[] { "Clientes" }, newLog);
            return newLog;
        }

        /// <summary>
        /// Logs in, then makes the server hold its replies past the channel's timeout, which is
        /// shortened from the binding's minute so that the call times out after it has run.
        /// </summary>
        private void SlowReplies()
        {
            Login("ana");
            host.Delay = TimeSpan.FromSeconds(1);
            // Reaches the proxy's private channel field by name. If that field is renamed,
            // GetField returns null and this line throws NullReferenceException. A 1 second delay
            // against a 300 ms timeout lets the server run the call while the client gives up.
            object channel = typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromMilliseconds(300);
        }

        [Fact]
        public void ProgramLogin_AcceptsUserAndRefusesMissingOne()
        {
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "secreto" }, dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, proxy.ProgramLogin(new object[] { "", "secreto" }, out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.Equal("Falta el usuario", error);
        }

        [Fact]
        public void ProviderData_ComesBackFromTheProvider()
        {
            // Provider names arrive as one comma-joined string, not an array.
            Assert.Equal("Clientes,Pedidos", proxy.AS_GetProviderNames());
            object ownerData = "propio";
            Assert.Equal(new object[] { "Pedidos" }, proxy.AS_GetParams("Pedidos", ref ownerData));
            Assert.Equal("propio", ownerData);

            int recsOut;
            object parameters = new object[] { 1, "a" };
            object records = proxy.AS_GetRecords("Clientes", 25, out recsOut, 0, "select", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "Clientes", "select", 1, "a" }, records);
            Assert.Equal(25, recsOut);
            // The test expects the ref Params to come back as an empty string, not as the array
            // sent.
            Assert.Equal("", parameters);

            Assert.Equal(new object[] { 7, "fila" }, proxy.AS_RowRequest("Clientes", new object[] { 7, "fila" }, 1, ref ownerData));
            Assert.Equal(new object[] { "dato" }, proxy.AS_DataRequest("Clientes", new object[] { "dato" }));
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDeltaAndNullAsDBNull()
        {
            int errorCount;
            object ownerData = null;
            Assert.Equal(new object[] { "cambio" }, proxy.AS_ApplyUpdates("Clientes", new object[] { "cambio" }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // A null delta is expected back as DBNull.Value itself, hence Assert.Same.
            Assert.Same(DBNull.Value, proxy.AS_ApplyUpdates("Clientes", null, 0, out errorCount, ref ownerData));

            // An update whose reply times out has run on the server, so it is not sent again.
            SlowReplies();
            COMException ex = Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("Clientes", new object[] { "tarde" }, 0, out errorCount, ref ownerData));
            Assert.Equal("System.TimeoutException" + Inactividad, ex.Message);
            // Exactly one log line for the late update proves it reached the server once and was
            // not resent after the timeout.
            Assert.Single(log.ToString().Split('\n'), line => line.StartsWith("AS_ApplyUpdates Clientes, [tarde]"));
        }

        [Fact]
        public void AS_Execute_HandsOwnerDataBack()
        {
            object parameters = new object[] { 1 };
            object ownerData = null;
            proxy.AS_Execute("Pedidos", "borrar", ref parameters, ref ownerData);
            Assert.Equal("borrar", ownerData);
            Assert.Equal(new object[] { 1 }, parameters);
        }

        [Fact]
        public void Generic_SendsArrayAndDBNullAsEmptyString()
        {
            object dataOut;
            Assert.Equal(2, proxy.Generic(new object[] { "a", 2 }, out dataOut));
            Assert.Equal(new object[] { "a", 2 }, dataOut);
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            // Both sides read DateTime.Now on the same machine, so one minute either way covers
            // the round trip.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramCalls_ReachTheServer()
        {
            proxy.ActualizarSalidas("PRG01");
            proxy.AsignaEmpresa(new object[] { "EMP9" });
            // These void calls return nothing, so only the host's log shows they arrived.
            // AsignaEmpresa's array is logged in brackets.
            Assert.Contains("ActualizarSalidas PRG01", log.ToString());
            Assert.Contains("AsignaEmpresa [EMP9]", log.ToString());

            object dataOut;
            proxy.BuscarPathProgramaArreglo(new object[] { "PRG01" }, "p", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "PRG01", "p", "A", "ana" }, dataOut);
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultDataAndError()
        {
            object dataOut;
            string error;
            Assert.Equal(2, proxy.EjecutarSQL(new object[] { "select 1", 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1", 5 }, dataOut);
            Assert.Equal("", error);

            SlowReplies();
            COMException ex = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "insert" }, out dataOut, out error));
            Assert.Equal("System.TimeoutException" + Inactividad, ex.Message);
            // As with AS_ApplyUpdates, one log line shows the timed-out EjecutarSQL ran once and
            // was not sent again.
            Assert.Single(log.ToString().Split('\n'), line => line.StartsWith("EjecutarSQL [insert]"));
        }

        [Fact]
        public void AS_GetRecords_SendsNullTextEmptyDBNullParamsAsEmptyStringAndWrapsScalar()
        {
            int recsOut;
            object ownerData = null;
            object parameters = DBNull.Value;
            // A null command text and DBNull params are both expected as empty strings in the
            // records: Clientes, "", "".
            Assert.Equal(new object[] { "Clientes", "", "" }, proxy.AS_GetRecords("Clientes", 1, out recsOut, 0, null, ref parameters, ref ownerData));
            parameters = 5;
            // A scalar param is expected to be wrapped in an array, so 5 is appended after the
            // empty command text.
            Assert.Equal(new object[] { "Clientes", "", 5 }, proxy.AS_GetRecords("Clientes", 1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void ServerFault_ReachesCallerAsCOMException()
        {
            object ownerData = null;
            COMException ex = Assert.Throws<COMException>(() => proxy.AS_GetParams("Facturas", ref ownerData));
            Assert.Equal("Proveedor desconocido: Facturas", ex.Message);
        }

        [Fact]
        public void AS_GetRecords_AfterDrop_ReconnectsAndReplaysLogin()
        {
            Login("ana");
            StringWriter newLog = Restart();
            int recsOut;
            object parameters = new object[] { "x" };
            object ownerData = null;
            Assert.Equal(new object[] { "Clientes", "q", "x" }, proxy.AS_GetRecords("Clientes", 1, out recsOut, 0, "q", ref parameters, ref ownerData));
            // The replayed login must be the first call the new server sees, with the same user
            // and password as before the drop.
            Assert.StartsWith("ProgramLogin [ana, secreto]", newLog.ToString());
        }

        [Fact]
        public void AS_GetRecords_AfterDrop_ThrowsWhenReplayedLoginIsRefused()
        {
            Login("");
            Restart();
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            COMException ex = Assert.Throws<COMException>(() => proxy.AS_GetRecords("Clientes", 1, out recsOut, 0, "q", ref parameters, ref ownerData));
            Assert.Equal("Falta el usuario", ex.Message);
        }

        [Fact]
        public void CallsThatDoNotRetry_AfterDrop_ReportTheDrop()
        {
            Login("ana");
            host.Stop();
            object dataOut;
            COMException ex = Assert.Throws<COMException>(() => proxy.Generic(new object[] { 1 }, out dataOut));
            // The server stays down. Any System exception type name is accepted, followed by the
            // inactivity text.
            Assert.Matches(@"^System\.[\w.]+Exception" + Inactividad + "$", ex.Message);

            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            // With the server down, ProgramLogin is expected to return 0 but fill error, not
            // throw.
            Assert.NotEmpty(error);
            proxy.Dispose();
        }
    }
}
