/*
 * Logs in to the application server through KNmPeemb with the host, port, user and password taken
 * from the command line. Only when that login returns 0 and a provider name follows does it go on:
 * it applies the remaining arguments as that provider's records, then prints the provider names,
 * that provider's records and the server's date. It disposes the object at the end.
 */
using System;
using System.Linq;
using KNmPeembBD;

namespace Example
{
    /// <summary>
    /// Does a COM caller's part: Example HOST PORT USER PASSWORD [PROVIDER RECORD...]
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Recurses into nested object arrays and wraps each level in braces, so { "a", { 1, 2 } }
        /// prints as "{a, {1, 2}}". Any other value goes through Convert.ToString, and null gives
        /// "".
        /// </summary>
        static string Text(object value)
        {
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "{" + string.Join(", ", items.Select(Text)) + "}";
        }

        static void Main(string[] args)
        {
            // The first four arguments are required; with fewer, indexing args throws before
            // anything is sent.
            KNmPeemb server = new KNmPeemb();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login == 0 && args.Length > 4)
            {
                object ownerData = "";
                object parameters = "";
                int count;
                // ToArray<object> turns the trailing string arguments into an object[] that
                // travels as the Delta. For "Example h p u pw clientes uno dos", the delta is {
                // "uno", "dos" }.
                server.AS_ApplyUpdates(args[4], args.Skip(5).ToArray<object>(), 0, out count, ref ownerData);
                Console.WriteLine("AS_GetProviderNames: " + Text(server.AS_GetProviderNames()));
                // Passes -1 as Count; count receives the number of records the server reports
                // back.
                object records = server.AS_GetRecords(args[4], -1, out count, 0, "", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Text(records) + " RecsOut " + count);
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            server.Dispose();
        }
    }
}
