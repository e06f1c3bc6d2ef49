/*
 * Declares the COM-visible contract that KNmPeemb implements. COM clients use it to set the server
 * address, log in and run the generic, SQL and program-lookup operations. Parameters typed object
 * carry variants that the implementation casts to object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPeembBD
{
    [ComVisible(true)]
    [Guid("17A04EF3-9FA0-4119-96ED-D203AFFA5DFD")]
    public interface IKNmPeemb
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
