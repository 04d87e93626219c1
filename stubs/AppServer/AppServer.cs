// Stand-in for the application server, which is not to be had: it keeps a session per client
// and, with no database and no business rules, answers each call from the request itself, so
// that a caller sees what reached the server. Usage: AppServer.exe PORT [PROVIDER...]
using System;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KNmPdpreBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class StandInServer : IKNmPdpreWCF
    {
        /// <summary>The provider names that AS_GetProviderNames returns.</summary>
        public static string[] ProviderNames = new string[0];
        /// <summary>How long AS_ApplyUpdates and EjecutarSQL take, so a caller's timeout can be tried.</summary>
        public static TimeSpan Delay = TimeSpan.Zero;
        private bool logged;

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(StandInServer), new Uri("net.tcp://localhost:" + port + "/"));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmPdpreWCF), new NetTcpBinding(SecurityMode.None), "IKNmPdpreWCF");
            KnownTypesBehavior.ApplyTo(endpoint.Contract);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ProviderNames = args.Skip(1).ToArray();
            Open(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on port " + args[0]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private void CheckLogin()
        {
            if (!logged)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no válido";
                return 1;
            }
            logged = true;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            System.Threading.Thread.Sleep(Delay);
            ErrorCount = 0;
            OwnerData = new object[] { ProviderName, Delta, MaxErrors, OwnerData };
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            RecsOut = Params.Length;
            return new object[] { ProviderName, CommandText }.Concat(Params).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return new object[] { ProviderName, Data };
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", ProviderNames);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return new object[] { ProviderName, Row, RequestType, OwnerData };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Params = new object[] { ProviderName, CommandText, Params };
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

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            System.Threading.Thread.Sleep(Delay);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int DiviPol(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            CheckLogin();
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }
    }
}
