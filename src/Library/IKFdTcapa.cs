/*
 * COM-visible contract, with a fixed interface Guid, for the operations KFdTcapa exposes besides
 * the Midas.IAppServer members. Set_Appserver chooses the service endpoint. The other methods take
 * and return variant-style objects that the implementation turns into arrays for the service.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Microsoft.Win32;

namespace KFdTcapaBD
{
    [Guid("A78398F7-6AC1-4CC6-B364-03B24BD5E17A")]
    [ComVisible(true)]
    public interface IKFdTcapa
    {
        /// <summary>
        /// Must be called before any other method, because it creates the channel that they all
        /// use.
        /// </summary>
        void Set_Appserver(string servidor, string servicio);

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
