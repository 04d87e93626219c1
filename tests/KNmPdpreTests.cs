/*
 * Runs KNmPdpre against an in-process StandInServer that echoes each request. The tests check what
 * the client sent, and what it made of each reply, against that echo. xUnit builds a new instance
 * for each test, so each test gets its own free loopback port, host and client, and Dispose tears
 * them down. RestartServer drops every session so that the client's reconnect and error paths run.
 * Channel reaches the client's private WCF channel by reflection so that a test can set its
 * timeout or read its state.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmPdpreBD.Tests
{
    /// <summary>Drives KNmPdpre against the stand-in application server, hosted in-process.</summary>
    public class KNmPdpreTests : IDisposable
    {
        /// <summary>
        /// The port stays fixed for the instance, so RestartServer reopens at the address the
        /// client still points to.
        /// </summary>
        private readonly int port;
        private ServiceHost host;
        private readonly KNmPdpre client = new KNmPdpre();
        private object dataOut;
        private string error;

        public KNmPdpreTests()
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped before the
            // host opens so that the port is released for it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Both fields are static and shared by every host and test. They are reset here
            // because TimedOutWrites_AreNotSentAgain raises Delay.
            StandInServer.ProviderNames = new[] { "Clientes", "Pedidos" };
            StandInServer.Delay = TimeSpan.Zero;
            host = StandInServer.Open(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            client.Dispose();
            host.Abort();
        }

        /// <summary>Ends every session, as a restarted application server does.</summary>
        private void RestartServer()
        {
            // Abort drops every session at once. The new host's server instances start logged out,
            // so a client call succeeds only if the client logs in again.
            host.Abort();
            host = StandInServer.Open(port);
        }

        private IClientChannel Channel()
        {
            // If the field "com" is renamed, GetField returns null and every test that uses this
            // helper fails with NullReferenceException.
            return (IClientChannel)typeof(KNmPdpre).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        }

        private void Login()
        {
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        [Fact]
        public void ProgramLogin_LogsInAndRefusesAnEmptyUser()
        {
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "clave" }, dataOut);

            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario no válido", error);
        }

        [Fact]
        public void AS_GetRecords_ShapesCommandTextAndParams()
        {
            Login();
            int recsOut;
            object ownerData = "od";
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { "Clientes", "", "" }, client.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal("", parameters);

            parameters = 5;
            Assert.Equal(new object[] { "Clientes", "SELECT", 5 }, client.AS_GetRecords("Clientes", -1, out recsOut, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);

            parameters = new object[] { 1, "a" };
            Assert.Equal(new object[] { "Clientes", "SELECT", 1, "a" }, client.AS_GetRecords("Clientes", -1, out recsOut, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            Assert.Equal("od", ownerData);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullForNoFailedRow()
        {
            Login();
            int errorCount;
            object ownerData = "od";
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Clientes", "delta", 3, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal(new object[] { "Clientes", "delta", 3, "od" }, ownerData);
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsEmptyItemAndLetsAWrongTypeThrow()
        {
            Login();
            Assert.Equal(new object[] { "Clientes", new object[] { "" } }, client.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal(new object[] { "Clientes", new object[] { 7 } }, client.AS_DataRequest("Clientes", new object[] { 7 }));
            // A string is neither DBNull nor object[], and the call is expected to throw
            // InvalidCastException rather than COMException.
            Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("Clientes", "x"));
        }

        [Fact]
        public void OtherDataProviderCalls_ReachTheServer()
        {
            Login();
            Assert.Equal("Clientes,Pedidos", client.AS_GetProviderNames());
            object ownerData = "od";
            Assert.Equal(new object[] { "Clientes", "od" }, client.AS_GetParams("Clientes", ref ownerData));
            Assert.Equal(new object[] { "Clientes", "fila", 2, "od" }, client.AS_RowRequest("Clientes", "fila", 2, ref ownerData));
            object parameters = 9;
            client.AS_Execute("Clientes", "UPDATE", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "Clientes", "UPDATE", 9 }, parameters);
        }

        [Fact]
        public void ServiceCalls_ReachTheServer()
        {
            Login();
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, client.Generic(new object[] { "g", 1 }, out dataOut));
            Assert.Equal(new object[] { "g", 1 }, dataOut);
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.ActualizarSalidas("PROG");
            client.BuscarPathProgramaArreglo(new object[] { "p" }, "params", "T", "U", out dataOut);
            // The nested object[] survives the round trip because Open applies KnownTypesBehavior
            // to the host's contract.
            Assert.Equal(new object[] { new object[] { "p" }, "params", "T", "U" }, dataOut);
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
            client.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal(1, client.DiviPol(new object[] { "05" }, out dataOut, out error));
            Assert.Equal(new object[] { "05" }, dataOut);
        }

        [Fact]
        public void ReconnectingCalls_ReplayTheLoginOnANewChannel()
        {
            Login();
            int count;
            object ownerData = "od";
            object parameters = 1;
            var calls = new Func<object>[]
            {
                () => client.AS_ApplyUpdates("Clientes", "delta", 0, out count, ref ownerData),
                () => client.AS_GetRecords("Clientes", -1, out count, 0, "SELECT", ref parameters, ref ownerData),
                () => client.AS_DataRequest("Clientes", DBNull.Value),
                () => client.AS_GetProviderNames(),
                () => client.AS_GetParams("Clientes", ref ownerData),
                () => client.AS_RowRequest("Clientes", "fila", 0, ref ownerData),
                () => client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error),
            };
            foreach (var call in calls)
            {
                // Each call meets a session the restart has dropped. A non-null result shows it
                // got a reply from the new host, which throws "Sesión no iniciada" unless the
                // client logged in again. EjecutarSQL's int result is boxed, so it is never null.
                RestartServer();
                Assert.NotNull(call());
            }
        }

        [Fact]
        public void TimedOutWrites_AreNotSentAgain()
        {
            // The 2 s delay outlasts the 1 s OperationTimeout set below, so both writes time out.
            StandInServer.Delay = TimeSpan.FromSeconds(2);
            int errorCount;
            object ownerData = "od";
            var calls = new Action[]
            {
                () => client.AS_ApplyUpdates("Clientes", "delta", 0, out errorCount, ref ownerData),
                () => client.EjecutarSQL(new object[] { "INSERT" }, out dataOut, out error),
            };
            foreach (var call in calls)
            {
                Login();
                Channel().OperationTimeout = TimeSpan.FromSeconds(1);
                // The wait reaches OperationTimeout, so FaultingChannelProxy leaves the
                // TimeoutException as it is. The client is expected to report it with the
                // idle-time text instead of sending the write again.
                var e = Assert.Throws<COMException>(call);
                Assert.EndsWith("por favor ingrese nuevamente", e.Message);
                // This re-points the client at the server, and the next iteration then logs in
                // again.
                client.Set_Appserver("localhost", port.ToString());
            }
        }

        [Fact]
        public void CallThatDoesNotReconnect_ReportsTheIdleTimeText()
        {
            Login();
            RestartServer();
            // Generic is not among the calls that reconnect, so after a restart it fails with the
            // same idle-time text.
            var e = Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut));
            Assert.EndsWith("por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void Reconnect_WithARefusedLastLogin_ThrowsTheLoginError()
        {
            Login();
            // The last login the client made was refused. The reconnect is expected to replay that
            // one, not the earlier successful login, so the server's refusal text becomes the
            // exception message.
            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            RestartServer();
            var e = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal("Usuario no válido", e.Message);
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            var e = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal("Sesión no iniciada", e.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannelOrAbortsAFaultedOne()
        {
            // The channel is read before Dispose so that its state can be checked afterwards.
            var channel = Channel();
            Login();
            client.Dispose();
            Assert.Equal(CommunicationState.Closed, channel.State);

            var other = new KNmPdpre();
            other.Set_Appserver("localhost", port.ToString());
            Assert.Equal(0, other.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            RestartServer();
            // The restart breaks the connection, so the proxy marks the channel faulted and Close
            // would throw. The test passes only if Dispose completes without throwing.
            Assert.Throws<COMException>(() => other.Generic(DBNull.Value, out dataOut));
            other.Dispose();
        }
    }
}
