// The desktop client's part: dotnet run --project example -- host port user
using System;
using KNmSupagBD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            using (KNmSupag appServer = new KNmSupag())
            {
                // Set_Appserver has to come before every other call: the tests expect a
                // COMException from a call made without it.
                appServer.Set_Appserver(args[0], args[1]);
                object dataOut;
                string txtError;
                int login = appServer.ProgramLogin(new object[] { args[2] }, out dataOut, out txtError);
                Console.WriteLine("ProgramLogin: " + login + " " + Texto(dataOut) + " " + txtError);

                object ownerData = null;
                int errorCount;
                // The server keeps this delta under the provider name, so the AS_GetRecords call
                // below reads the same rows back.
                object result = appServer.AS_ApplyUpdates("Empleados", new object[] { "1", "Ana Pérez" }, 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + Texto(result) + " errores " + errorCount);

                int recsOut;
                // The tests expect DBNull.Value to reach the server as a one-element array holding
                // an empty string.
                object param = DBNull.Value;
                object records = appServer.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref param, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Texto(records) + " registros " + recsOut);

                Console.WriteLine("AS_GetProviderNames: " + Texto(appServer.AS_GetProviderNames()));
                Console.WriteLine("BuscarFechaServidor: " + appServer.BuscarFechaServidor());
            }
        }

        /// <summary>
        /// Recurses into nested arrays, so {"1", {"a", "b"}} prints as "{1, {a, b}}". A null value
        /// prints as an empty string, because Convert.ToString returns string.Empty for a null
        /// object.
        /// </summary>
        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "}";
        }
    }
}
