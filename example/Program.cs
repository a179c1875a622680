// The host's part, as a COM client would play it on Windows: creates KNmRdned (directly, as there
// is no COM here), connects, logs in and uses it.
// Use: Example.exe HOST PORT USER PASSWORD
using System;

using KactusClient;

namespace Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            using (KNmRdned cliente = new KNmRdned())
            {
                cliente.Set_Appserver(args[0], args[1]);

                object datos;
                string error;
                int rc = cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + rc + " " + error);
                if (rc != 0)
                {
                    return rc;
                }

                Console.WriteLine("Fecha del servidor: " + cliente.BuscarFechaServidor());

                int errores;
                object owner = null;
                cliente.AS_ApplyUpdates("Ejemplo", "primer registro\nsegundo registro", 0, out errores, ref owner);
                int leidos;
                object parametros = DBNull.Value;
                object registros = cliente.AS_GetRecords("Ejemplo", -1, out leidos, 0, null, ref parametros, ref owner);
                Console.WriteLine("Registros leídos: " + leidos);
                Console.WriteLine(registros);
                return 0;
            }
        }
    }
}
