using System.CodeDom.Compiler;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace KactusBridge
{
    namespace ServiceReference
    {
        [GeneratedCode("System.ServiceModel", "4.0.0.0")]
        [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmCescpWCF", SessionMode = SessionMode.Required)]
        public interface IAppServerService
        {
            [OperationContract(Action = "http://kactus/IKNmCescpWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmCescpWCF/AS_ApplyUpdatesResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmCescpWCF/AS_GetRecordsResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmCescpWCF/AS_DataRequestResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            object AS_DataRequest(string ProviderName, object[] Data);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmCescpWCF/AS_GetProviderNamesResponse")]
            object AS_GetProviderNames();

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmCescpWCF/AS_GetParamsResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            object AS_GetParams(string ProviderName, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmCescpWCF/AS_RowRequestResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/AS_Execute", ReplyAction = "http://kactus/IKNmCescpWCF/AS_ExecuteResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmCescpWCF/ProgramLoginResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out String pStError);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/Generic", ReplyAction = "http://kactus/IKNmCescpWCF/GenericResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            int Generic(object[] pDataIN, out object[] pDataOUT);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmCescpWCF/BuscarFechaServidorResponse")]
            System.DateTime BuscarFechaServidor();

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmCescpWCF/ActualizarSalidasResponse")]
            void ActualizarSalidas(string pStCodProg);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmCescpWCF/BuscarPathProgramaArregloResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmCescpWCF/GenerarRMTResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            int GenerarRMT(object[] pDataIN);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmCescpWCF/AsignaEmpresaResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            void AsignaEmpresa(object[] pDataIN);

            [OperationContract(Action = "http://kactus/IKNmCescpWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmCescpWCF/EjecutarSQLResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out String pStError);
        }

    }
}
