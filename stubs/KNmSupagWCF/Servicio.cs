// Stand-in for the application server's IKNmSupagWCF service: one object per session. Every
// answer is worked out from the request; what AS_ApplyUpdates and AS_Execute keep is shared by
// all the sessions of the process.
using System;
using System.Collections.Concurrent;
using System.Linq;
using KNmSupagBD.ServiceReference;

namespace KNmSupagWCF
{
    class Servicio : IKNmSupagWCF
    {
        static readonly ConcurrentDictionary<string, object> datos = new ConcurrentDictionary<string, object>();
        static readonly ConcurrentDictionary<string, object> parametros = new ConcurrentDictionary<string, object>();
        string usuario;
        object empresa;

        void Sesion()
        {
            if (usuario == null)
                throw new InvalidOperationException("La sesión no ha ingresado: llame primero a ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Debe indicar un usuario";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            object vntData;
            RecsOut = datos.TryGetValue(ProviderName, out vntData) ? 1 : 0;
            OwnerData = Params;
            return vntData;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", datos.Keys.OrderBy(k => k, StringComparer.Ordinal));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            parametros[ProviderName] = Params;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            object vntParams;
            parametros.TryGetValue(ProviderName, out vntParams);
            return vntParams;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Row;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], empresa };
            pStError = "";
            return 0;
        }
    }
}
