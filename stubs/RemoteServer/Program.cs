// Stand-in for the remote application server, which can't be had here: a plain console program
// that serves the contract of src/ServiceReference/IRemoteService.cs over net.tcp, so that
// KNmRdned has something real to talk to. It keeps the logins given on its command line, one
// company per session and, shared by all sessions, named lists of text records as data
// providers; there is no database behind it.
// Use: RemoteServer.exe PORT USER:PASSWORD...
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using KactusClient.ServiceReference;

namespace RemoteServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class RemoteService : IRemoteService
    {
        internal static readonly Dictionary<string, string> Usuarios = new Dictionary<string, string>();
        static readonly Dictionary<string, List<string>> Proveedores = new Dictionary<string, List<string>>();

        string usuario;
        string empresa;

        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor ?? "null").Replace("\n", "\\n") : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        /// <summary>
        /// Prints the call and, unless the session has logged in, refuses it with a fault.
        /// </summary>
        void Llamada(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + " [" + usuario + "] " + string.Join(", ", argumentos.Select(Texto)));
            if (usuario == null)
                throw new FaultException("La sesión no ha sido iniciada: ingrese primero con su usuario y contraseña");
        }

        /// <summary>
        /// The records of a provider, created empty on first use. The caller holds the lock.
        /// </summary>
        static List<string> Registros(string proveedor)
        {
            List<string> registros;
            if (!Proveedores.TryGetValue(proveedor ?? "", out registros))
                Proveedores[proveedor ?? ""] = registros = new List<string>();
            return registros;
        }

        static string Filtrar(string proveedor, object[] filtro, int cantidad, out int encontrados)
        {
            string texto = filtro != null && filtro.Length > 0 ? Convert.ToString(filtro[0]) : "";
            lock (Proveedores)
            {
                IEnumerable<string> registros = Registros(proveedor).Where(r => r.Contains(texto));
                if (cantidad >= 0)
                    registros = registros.Take(cantidad);
                List<string> lista = registros.ToList();
                encontrados = lista.Count;
                return string.Join("\n", lista);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string nombre = Convert.ToString(pDataIN[0]);
            Console.WriteLine("ProgramLogin [" + nombre + "]");
            string clave;
            if (Usuarios.TryGetValue(nombre, out clave) && clave == Convert.ToString(pDataIN[1]))
            {
                usuario = nombre;
                pDataOUT = new object[] { nombre };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o contraseña incorrectos";
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic", pDataIN);
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Proveedores)
            {
                Registros(ProviderName).AddRange(Convert.ToString(Delta).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l != ""));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            return Filtrar(ProviderName, Params, Count, out RecsOut);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest", ProviderName, Data);
            int encontrados;
            return Filtrar(ProviderName, Data, -1, out encontrados);
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            lock (Proveedores)
            {
                return string.Join(",", Proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams", ProviderName, OwnerData);
            lock (Proveedores)
            {
                return Registros(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (Proveedores)
            {
                return Registros(ProviderName)[Convert.ToInt32(Row)];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (Proveedores)
            {
                OwnerData = Registros(ProviderName).RemoveAll(r => r == CommandText);
            }
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Uso: RemoteServer.exe PUERTO USUARIO:CLAVE...");
                return 2;
            }
            foreach (string par in args.Skip(1))
            {
                int dos_puntos = par.IndexOf(':');
                RemoteService.Usuarios[par.Substring(0, dos_puntos)] = par.Substring(dos_puntos + 1);
            }
            string direccion = "net.tcp://localhost:" + args[0] + "/";
            ServiceHost host = new ServiceHost(typeof(RemoteService));
            host.AddServiceEndpoint(typeof(IRemoteService), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("Servidor de aplicaciones escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
