using System;
using System.Runtime.InteropServices;
using System.Threading;

using KactusClient;
using Xunit;

namespace KNmRdnedBD.Tests
{
    /// <summary>
    /// Each job of KNmRdned, called as a host calls it, against the stand-in application server.
    /// </summary>
    [Collection("Servidor")]
    public class KNmRdnedTests
    {
        /// <summary>
        /// xUnit injects this through the collection, so it is the same instance and port in every
        /// test of this class.
        /// </summary>
        readonly Servidor servidor;

        public KNmRdnedTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_ReturnsServerDataOrRefusal()
        {
            using (KNmRdned cliente = servidor.Conectar(false))
            {
                // Connecting again releases the earlier session: ten left open block the login.
                for (int i = 0; i < 10; i++)
                    cliente.Set_Appserver("localhost", servidor.Puerto);
                object datos;
                string error;
                Assert.Equal(0, cliente.ProgramLogin(new object[] { Servidor.Usuario, Servidor.Clave }, out datos, out error));
                Assert.Equal(new object[] { Servidor.Usuario }, datos);

                Assert.Equal(1, cliente.ProgramLogin(new object[] { Servidor.Usuario, "otra" }, out datos, out error));
                Assert.Contains("contraseña incorrectos", error);
            }
        }

        [Fact]
        public void Failures_ReachTheHostAsComException()
        {
            using (KNmRdned cliente = servidor.Conectar(false))
            {
                object datos;
                string error;
                // Before any login, the server's Llamada throws a FaultException. The test expects
                // the host to see it as a COMException that still carries the server's text.
                COMException fallo = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
                Assert.Contains("La sesión no ha sido iniciada", fallo.Message);

                // A lone string is passed where an object array is expected, and the test requires
                // that to surface as a COMException too.
                Assert.Throws<COMException>(() => cliente.ProgramLogin(Servidor.Usuario, out datos, out error));
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerClock()
        {
            using (KNmRdned cliente = servidor.Conectar())
            {
                // The server replies with its own DateTime.Now, so a minute either way leaves room
                // for transit and slow machines.
                Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void AsignaEmpresa_And_Generic_SendInputToSessionCompany()
        {
            using (KNmRdned cliente = servidor.Conectar())
            {
                object datos;
                cliente.AsignaEmpresa(new object[] { "E01" });
                // The server returns the input's length, 2, and puts the session's user and
                // company ahead of the input.
                Assert.Equal(2, cliente.Generic(new object[] { "a", 7 }, out datos));
                Assert.Equal(new object[] { Servidor.Usuario, "E01", "a", 7 }, datos);

                // The test expects DBNull to reach the server as a single empty string, which
                // gives a length of 1.
                Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { Servidor.Usuario, "E01", "" }, datos);
            }
        }

        [Fact]
        public void ActualizarSalidas_ReachesServer()
        {
            using (KNmRdned cliente = servidor.Conectar())
            {
                // This call returns nothing, so the only sign it reached the server is the line
                // Llamada prints in the format "name [user] arguments".
                cliente.ActualizarSalidas("PRG77");
                // The server's line is read from its output apart from the reply: wait for it.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    lock (servidor.Lineas)
                        return servidor.Lineas.Contains("ActualizarSalidas [ana] PRG77");
                }, TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathPerProgram()
        {
            using (KNmRdned cliente = servidor.Conectar())
            {
                object datos;
                cliente.BuscarPathProgramaArreglo(new object[] { "nomina", "ventas" }, "-x", "A", "ana", out datos);
                Assert.Equal(new object[] { "nomina.exe -x", "ventas.exe -x" }, datos);
            }
        }

        [Fact]
        public void GenerarRMT_ReturnsServerCode()
        {
            using (KNmRdned cliente = servidor.Conectar())
            {
                Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void EjecutarSQL_ReturnsServerRows()
        {
            using (KNmRdned cliente = servidor.Conectar())
            {
                object datos;
                string error;
                Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                Assert.Equal(new object[] { "SELECT 1" }, datos);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void DataProvider_StoresReadsAndRemovesRecords()
        {
            using (KNmRdned cliente = servidor.Conectar())
            {
                int cuenta;
                object owner = null;
                // AS_ApplyUpdates returns null on the server, and the host is expected to get
                // DBNull. The delta is split at each newline into three records.
                Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Clientes", "ana\nbeto\nabel", 0, out cuenta, ref owner));
                Assert.Equal(0, cuenta);
                Assert.Contains("Clientes", ((string)cliente.AS_GetProviderNames()).Split(','));

                object parametros = DBNull.Value;
                // A Count of -1 skips Take, and DBNull leaves the filter empty, so all three
                // records match.
                Assert.Equal("ana\nbeto\nabel", cliente.AS_GetRecords("Clientes", -1, out cuenta, 0, null, ref parametros, ref owner));
                Assert.Equal(3, cuenta);
                parametros = "a";
                // The records that contain "a" are "ana" and "abel", and a Count of 1 keeps only
                // "ana". Afterwards the ref Params is expected back as an empty string.
                Assert.Equal("ana", cliente.AS_GetRecords("Clientes", 1, out cuenta, 0, "", ref parametros, ref owner));
                Assert.Equal("", parametros);

                Assert.Equal("ana\nbeto\nabel", cliente.AS_DataRequest("Clientes", DBNull.Value));
                Assert.Equal("beto", cliente.AS_DataRequest("Clientes", new object[] { "t" }));
                Assert.Equal(3, cliente.AS_GetParams("Clientes", ref owner));
                // The row index is zero-based: 1 selects "beto", the second record stored.
                Assert.Equal("beto", cliente.AS_RowRequest("Clientes", 1, 0, ref owner));

                // The server removes every record equal to CommandText and returns the number
                // removed, 1, through OwnerData. This leaves "abel" at index 1.
                cliente.AS_Execute("Clientes", "beto", ref parametros, ref owner);
                Assert.Equal(1, owner);
                Assert.Equal("abel", cliente.AS_RowRequest("Clientes", 1, 0, ref owner));
            }
        }

        [Fact]
        public void DroppedConnection_ReconnectsAndRetriesOnce()
        {
            using (KNmRdned cliente = servidor.Conectar())
            using (KNmRdned sinReintento = servidor.Conectar())
            {
                // Kills the server process and starts a new one on the same port. Both clients'
                // sessions are lost, and the new process has no logins.
                servidor.Reiniciar();

                object datos;
                string error;
                // The new process refuses calls from a session that has not logged in. So for this
                // call to succeed, the client must reconnect, log in again and retry.
                Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
                Assert.Equal(new object[] { "SELECT 2" }, datos);

                // The second client is expected to fail instead, with this message.
                COMException fallo = Assert.Throws<COMException>(() => sinReintento.AS_GetProviderNames());
                Assert.Contains("El tiempo de inactividad ha sido superado", fallo.Message);
            }
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            KNmRdned cliente = servidor.Conectar();
            cliente.Dispose();
            // Once the client is disposed, any call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { "a" }));
        }
    }
}
