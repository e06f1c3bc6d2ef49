// Stand-in for the application server, which can't be had here: it serves IKNmPeembWCF over
// net.tcp, checks the login given on its command line and keeps records in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KNmPeembBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IKNmPeembWCF
    {
        /// <summary>One line a call: its operation's name and arguments.</summary>
        public static readonly List<string> Log = new List<string>();
        static readonly Dictionary<string, List<object>> records = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        static string user, password;
        bool loggedIn;

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/IKNmPeembWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port, string user, string password)
        {
            AppServer.user = user;
            AppServer.password = password;
            ServiceHost host = new ServiceHost(typeof(AppServer), new Uri("net.tcp://localhost:" + port + "/"));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmPeembWCF), new NetTcpBinding(SecurityMode.None), "IKNmPeembWCF");
            KnownTypesFormatter.AddTo(endpoint.Contract);
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        static string Text(object value)
        {
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "{" + string.Join(", ", items.Select(Text)) + "}";
        }

        void Call(string operation, params object[] args)
        {
            string line = operation + "(" + string.Join(", ", args.Select(Text)) + ")";
            Console.WriteLine(line);
            lock (Log) Log.Add(line);
            if (!loggedIn && operation != "ProgramLogin") throw new FaultException("Sesión no iniciada");
        }

        static List<object> Records(string provider)
        {
            List<object> list;
            if (!records.TryGetValue(provider, out list)) throw new FaultException("Proveedor no existe: " + provider);
            return list;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", (object)pDataIN);
            loggedIn = pDataIN.Length == 2 && Equals(pDataIN[0], user) && Equals(pDataIN[1], password);
            pDataOUT = loggedIn ? new object[] { user } : new object[0];
            pStError = loggedIn ? "" : "Usuario o clave no válidos";
            return loggedIn ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (records)
            {
                if (!records.ContainsKey(ProviderName)) records[ProviderName] = new List<object>();
                records[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (records)
            {
                List<object> list = Records(ProviderName);
                object[] result = (Count >= 0 ? list.Take(Count) : list).ToArray();
                RecsOut = result.Length;
                return result;
            }
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (records) return records.Keys.ToArray<object>();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (parameters) parameters[ProviderName] = Params;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            object result;
            lock (parameters) return parameters.TryGetValue(ProviderName, out result) ? result : new object[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }
    }
}
