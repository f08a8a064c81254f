/*
 * Declares the COM-facing operations that KNmCescp implements, apart from the data-provider calls
 * it gets from Midas.IAppServer. Array arguments are typed as object here, and the implementation
 * casts them to object[] before forwarding them to the service.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.ServiceModel.Configuration;

namespace KactusBridge
{
    [ComVisible(true)]
    [Guid("55B4B2B9-6C41-4B5B-A02C-10CD38FE40E2")]
    public interface IAppServerClient
    {
        /// <summary>
        /// In KNmCescp this has to be called before any other member, because it creates the
        /// channel that all the others use.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
