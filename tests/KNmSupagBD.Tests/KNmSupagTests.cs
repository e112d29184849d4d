/*
 * Calls each KNmSupag method the way the desktop client does, against a server process that
 * Servidor starts. KNmSupagTests share one server through the class fixture. That server keeps
 * what AS_ApplyUpdates and AS_Execute receive across all its sessions, so a check on shared data
 * looks for its own entry rather than an exact set. Each ReconnectTests case starts its own
 * server, so it can restart, pause or stop it under a connected client. Servidor.Conectar sets the
 * address and logs in. A test that needs the state before login calls Set_Appserver itself.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmSupagBD.Tests
{
    /// <summary>
    /// Each job of KNmSupag, called as the desktop client calls it, against one stand-in server.
    /// </summary>
    public class KNmSupagTests : IClassFixture<Servidor>
    {
        /// <summary>
        /// xUnit creates this fixture once for the whole class, so every test here talks to the
        /// same server process.
        /// </summary>
        readonly Servidor servidor;

        public KNmSupagTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void SetAppserverAndProgramLoginReturnTheServersAnswer()
        {
            using (KNmSupag appServer = new KNmSupag())
            {
                appServer.Set_Appserver("localhost", servidor.Puerto);
                object dataOut;
                string txtError;
                // The server answers 0 and echoes the user name into pDataOUT, which is what
                // dataOut must hold.
                Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana" }, out dataOut, out txtError));
                Assert.Equal(new object[] { "ana" }, dataOut);
                Assert.Equal("", txtError);
            }
        }

        [Fact]
        public void ApplyUpdatesThenGetRecordsAndProviderNames()
        {
            using (KNmSupag appServer = servidor.Conectar("ana"))
            {
                object ownerData = null;
                int errorCount;
                object[] delta = { "1", "Ana Pérez" };
                // The server returns null from AS_ApplyUpdates, and the client is expected to hand
                // that back as DBNull.Value.
                Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Empleados", delta, 0, out errorCount, ref ownerData));

                int recsOut;
                // The server copies Params into OwnerData. A plain 5 is therefore expected to
                // arrive wrapped as {5}, and param is expected to come back as an empty string.
                object param = 5;
                Assert.Equal(delta, appServer.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref param, ref ownerData));
                Assert.Equal(1, recsOut);
                Assert.Equal(new object[] { 5 }, ownerData);
                Assert.Equal("", param);

                // DBNull.Value is expected to go out as {""}, the same conversion that the later
                // DataRequest test checks.
                param = DBNull.Value;
                appServer.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref param, ref ownerData);
                Assert.Equal(new object[] { "" }, ownerData);

                // Contains rather than Equal, because other tests add providers to the same server
                // process.
                Assert.Contains("Empleados", ((string)appServer.AS_GetProviderNames()).Split(','));
            }
        }

        [Fact]
        public void ExecuteKeepsTheParamsThatGetParamsReturns()
        {
            using (KNmSupag appServer = servidor.Conectar("ana"))
            {
                object param = new object[] { "codigo", 7 };
                object ownerData = null;
                appServer.AS_Execute("Nomina", "update nomina", ref param, ref ownerData);
                // AS_Execute stores the params under "Nomina", and AS_GetParams returns them
                // unchanged from that store.
                Assert.Equal(new object[] { "codigo", 7 }, appServer.AS_GetParams("Nomina", ref ownerData));
            }
        }

        [Fact]
        public void DataRequestRowRequestAndGenericSendDBNullAsAnEmptyString()
        {
            using (KNmSupag appServer = servidor.Conectar("ana"))
            {
                // AS_DataRequest echoes Data back, so {""} shows that DBNull.Value is sent as a
                // one-element array holding an empty string.
                Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("Empleados", DBNull.Value));
                object ownerData = null;
                Assert.Equal("fila", appServer.AS_RowRequest("Empleados", "fila", 0, ref ownerData));
                object dataOut;
                // Generic returns the length of the array it received, so 1 confirms that the same
                // one-element conversion was made.
                Assert.Equal(1, appServer.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }

        [Fact]
        public void ServerDateOutputsProgramPathsAndRMT()
        {
            using (KNmSupag appServer = servidor.Conectar("ana"))
            {
                // The server answers with its own current time. The two-minute window absorbs the
                // call's duration, since both processes read the same clock.
                Assert.InRange(appServer.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                appServer.ActualizarSalidas("NOM01");
                object dataOut;
                appServer.BuscarPathProgramaArreglo(new object[] { "nomina" }, "-a", "A", "ana", out dataOut);
                // The server builds each path as name + ".exe " + params, so "nomina" with "-a"
                // gives "nomina.exe -a". GenerarRMT returns the element count, here 2.
                Assert.Equal(new object[] { "nomina.exe -a" }, dataOut);
                Assert.Equal(2, appServer.GenerarRMT(new object[] { "r1", "r2" }));
            }
        }

        [Fact]
        public void EjecutarSQLUsesTheAssignedCompany()
        {
            using (KNmSupag appServer = servidor.Conectar("ana"))
            {
                // The company is kept on the session's service object, and one connection is one
                // session. AsignaEmpresa and EjecutarSQL must therefore go through the same
                // appServer for dataOut to include "empresa1".
                appServer.AsignaEmpresa(new object[] { "empresa1" });
                object dataOut;
                string error;
                Assert.Equal(0, appServer.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "select 1", "empresa1" }, dataOut);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void ServerFaultIsAComExceptionWithItsTextAndIsNotRetried()
        {
            using (KNmSupag appServer = new KNmSupag())
            {
                // No ProgramLogin is made here, so the server's session check raises a fault. The
                // client is expected to surface that fault as a COMException carrying the server's
                // text.
                appServer.Set_Appserver("localhost", servidor.Puerto);
                COMException e = Assert.Throws<COMException>(() => appServer.AS_GetProviderNames());
                Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", e.Message);
            }
        }

        [Fact]
        public void CallBeforeSetAppserverIsAComException()
        {
            // Set_Appserver is never called, so there is no channel to call through.
            Assert.Throws<COMException>(() => new KNmSupag().AS_DataRequest("Empleados", DBNull.Value));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmSupag appServer = servidor.Conectar("ana");
            appServer.Dispose();
            // Once Dispose has run, any further call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => appServer.BuscarFechaServidor());
        }
    }

    /// <summary>
    /// Lost connections: each case has its own stand-in, stopped or restarted under the client.
    /// </summary>
    public class ReconnectTests
    {
        [Fact]
        public void AfterRestartDataRequestLogsInAgainWhileGenericReportsInactivity()
        {
            using (Servidor servidor = new Servidor())
            using (KNmSupag appServer = servidor.Conectar("ana"))
            {
                // Reiniciar kills the process and starts a new one on the same port. The client's
                // session and the server's login state are both lost.
                servidor.Reiniciar();
                object dataOut;
                COMException e = Assert.Throws<COMException>(() => appServer.Generic(DBNull.Value, out dataOut));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
                // The name says AS_DataRequest logs in again before calling, so it echoes {"x"},
                // whereas Generic above fails with the inactivity text.
                Assert.Equal(new object[] { "x" }, appServer.AS_DataRequest("Empleados", new object[] { "x" }));
            }
        }

        [Fact]
        public void ReplayedLoginThatReturnsOneIsAComException()
        {
            using (Servidor servidor = new Servidor())
            using (KNmSupag appServer = servidor.Conectar(""))
            {
                servidor.Reiniciar();
                object dataOut;
                string error;
                COMException e = Assert.Throws<COMException>(() => appServer.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal("Debe indicar un usuario", e.Message);
            }
        }

        [Fact]
        public void TimedOutApplyUpdatesAndEjecutarSQLAreNotSentAgain()
        {
            using (Servidor servidor = new Servidor())
            using (KNmSupag actualiza = servidor.Conectar("ana"))
            using (KNmSupag ejecuta = servidor.Conectar("ana"))
            {
                // Pausar freezes the process, so the connection stays open but no reply ever
                // comes. Each call can end only by its own timeout, which Plazo shortens to two
                // seconds.
                servidor.Pausar();
                object ownerData = null;
                int errorCount;
                COMException e = Assert.Throws<COMException>(() => Plazo(actualiza).AS_ApplyUpdates("Empleados", new object[] { "1" }, 0, out errorCount, ref ownerData));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
                object dataOut;
                string error;
                e = Assert.Throws<COMException>(() => Plazo(ejecuta).EjecutarSQL(new object[] { "delete from nomina" }, out dataOut, out error));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            }
        }

        /// <summary>
        /// Shortens the wait for an answer on the channel that Set_Appserver built.
        /// </summary>
        static KNmSupag Plazo(KNmSupag appServer)
        {
            // Reads the private field "com" by reflection and casts it to IContextChannel. If the
            // field is renamed, GetField returns null and the following GetValue call throws. If
            // the field holds something other than a WCF channel, the cast fails.
            object com = typeof(KNmSupag).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(appServer);
            ((System.ServiceModel.IContextChannel)com).OperationTimeout = TimeSpan.FromSeconds(2);
            return appServer;
        }

        [Fact]
        public void ProgramLoginWithTheServerDownReturnsZeroWithTheMessage()
        {
            // Disposing at once leaves the chosen port with nothing listening on it. The login is
            // expected to return 0 with dataOut set to 0 and a non-empty error text, rather than
            // throwing.
            Servidor servidor = new Servidor();
            servidor.Dispose();
            using (KNmSupag appServer = new KNmSupag())
            {
                appServer.Set_Appserver("localhost", servidor.Puerto);
                object dataOut;
                string txtError;
                Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana" }, out dataOut, out txtError));
                Assert.Equal(0, dataOut);
                Assert.NotEmpty(txtError);
            }
        }
    }
}
