using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using KactusClient;
using Xunit;

namespace KNmRdnedBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (stubs/RemoteServer) as its own process on a free
    /// local port, so that a test can restart it, and keeps the lines it prints.
    /// </summary>
    public class Servidor : IDisposable
    {
        public const string Usuario = "ana";
        public const string Clave = "secreto";

        public readonly string Puerto;
        public readonly List<string> Lineas = new List<string>();
        Process proceso;

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        void Iniciar()
        {
            ManualResetEvent escuchando = new ManualResetEvent(false);
            proceso = new Process();
            proceso.StartInfo = new ProcessStartInfo("mono", "RemoteServer.exe " + Puerto + " " + Usuario + ":" + Clave)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            proceso.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (Lineas)
                    Lineas.Add(e.Data);
                escuchando.Set();
            };
            proceso.Start();
            proceso.BeginOutputReadLine();
            if (!escuchando.WaitOne(TimeSpan.FromSeconds(30)))
                throw new IOException("El servidor de aplicaciones no inició");
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        /// <summary>
        /// A client connected as a host connects it, and logged in when login is true.
        /// </summary>
        public KNmRdned Conectar(bool login = true)
        {
            // Mono's ServiceHost can lose a connection accepted while it still closes the session
            // that the test before ended; the client then waits on its login. Let that close end.
            Thread.Sleep(300);
            KNmRdned cliente = new KNmRdned();
            cliente.Set_Appserver("localhost", Puerto);
            object datos;
            string error;
            if (login)
                Assert.Equal(0, cliente.ProgramLogin(new object[] { Usuario, Clave }, out datos, out error));
            return cliente;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }

    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<Servidor>
    {
    }
}
