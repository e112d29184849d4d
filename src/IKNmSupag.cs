/*
 * Declares the COM contract for the client. It covers setting the appserver address, login, a
 * generic call, reading the server date, looking up program paths and running SQL. Most data
 * passes as untyped Object values.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KNmSupagBD
{
    [ComVisible(true), Guid("AD2DFED2-6B7B-46CA-B180-5593C3206658")]
    public interface IKNmSupag
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg); //08-03-2017

        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
