// Example: a client's part against the application server. Usage: Example.exe HOST PORT USER
using System;
using KNmPdpreBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The using block disposes the client on every way out of Main, including the early
            // return after a refused login.
            using (var client = new KNmPdpre())
            {
                // This must run before any other call on the client. With fewer than three
                // arguments, indexing args throws IndexOutOfRangeException.
                client.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // A nonzero result means the login was refused, and error then holds the server's
                // text.
                if (client.ProgramLogin(new object[] { args[2] }, out dataOut, out error) != 0)
                {
                    Console.WriteLine("ProgramLogin: " + error);
                    return 1;
                }
                Console.WriteLine("ProgramLogin: " + Show(dataOut));
                Console.WriteLine("AS_GetProviderNames: " + Show(client.AS_GetProviderNames()));

                int recsOut;
                object parameters = 42;
                object ownerData = "";
                object records = client.AS_GetRecords("Clientes", -1, out recsOut, 0, "SELECT * FROM CLIENTES WHERE ID = :ID", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Show(records) + ", RecsOut " + recsOut);

                int result = client.Generic(new object[] { "Generic", 1 }, out dataOut);
                Console.WriteLine("Generic: " + result + ", " + Show(dataOut));

                result = client.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM CLIENTES" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + ", " + Show(dataOut) + ", error '" + error + "'");

                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
            }
            return 0;
        }

        /// <summary>
        /// Writes nested object[] values recursively and every other value through
        /// Convert.ToString, which turns null into an empty string. For example, { "g", { 1, 2 } }
        /// becomes "{ g, { 1, 2 } }".
        /// </summary>
        private static string Show(object value)
        {
            var items = value as object[];
            return items == null ? Convert.ToString(value) : "{ " + string.Join(", ", Array.ConvertAll(items, Show)) + " }";
        }
    }
}
