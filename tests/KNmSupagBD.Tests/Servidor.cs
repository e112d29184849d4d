using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmSupagBD.Tests
{
    /// <summary>
    /// Starts the stand-in application server (stubs/KNmSupagWCF) as its own process on a free
    /// loopback port, and restarts it on the same port for the reconnect cases.
    /// </summary>
    public class Servidor : IDisposable
    {
        public string Puerto { get; }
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
            ProcessStartInfo inicio = new ProcessStartInfo("dotnet", "KNmSupagWCF.dll " + Puerto)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            };
            proceso = Process.Start(inicio);
            if (proceso.StandardOutput.ReadLine() == null)
                throw new IOException("El servidor no inició");
            proceso.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        /// <summary>
        /// Stops the process without ending it, so the client's requests get no answer.
        /// </summary>
        public void Pausar()
        {
            Process.Start("kill", "-STOP " + proceso.Id).WaitForExit();
        }

        public KNmSupag Conectar(object usuario)
        {
            KNmSupag appServer = new KNmSupag();
            appServer.Set_Appserver("localhost", Puerto);
            object dataOut;
            string txtError;
            appServer.ProgramLogin(new object[] { usuario }, out dataOut, out txtError);
            return appServer;
        }

        public void Dispose()
        {
            proceso.Kill(true);
            proceso.WaitForExit();
        }
    }
}
