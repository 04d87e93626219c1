using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AppServer;
using KNmPdpreBD;
using Xunit;

namespace KNmPdpreBD.Tests
{
    public class KNmPdpreTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KNmPdpre client = new KNmPdpre();

        public KNmPdpreTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = StandInServer.Open(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            client.Dispose();
            host.Abort();
        }

        [Fact]
        public void ProgramLogin_LogsInAndRefusesAnEmptyUser()
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "clave" }, dataOut);

            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario no válido", error);
        }
    }
}
