using Microsoft.VisualBasic;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace KNmPlcosBD.ServiceReference
{
    ///<summary>
    /// Definicion del servicio KNmPlcosBD.
    ///</summary>
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPlcosWCF", SessionMode = SessionMode.Required)]    
    public interface IPlcosService
    {
        #region Metodos de la Interfaz IAppServer
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPlcosWCF/AS_ApplyUpdatesResponse")]
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPlcosWCF/AS_GetRecordsResponse")]
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPlcosWCF/AS_DataRequestResponse")]
        Object AS_DataRequest(string ProviderName, object[] Data);
        
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPlcosWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();
        
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPlcosWCF/AS_GetParamsResponse")]
        Object AS_GetParams(string ProviderName, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPlcosWCF/AS_RowRequestResponse")]
		Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPlcosWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);
        #endregion Metodos de la Interfaz IAppServer

        #region Propios
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPlcosWCF/ProgramLoginResponse")]
        int ProgramLogin(Object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/Generic", ReplyAction = "http://kactus/IKNmPlcosWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(Object[] pDataIN, out Object[] pDataOUT);
        
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPlcosWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPlcosWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPlcosWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
                                            out Object[] pDataOUT);
        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPlcosWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPlcosWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPlcosWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPlcosWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion
    }
}
