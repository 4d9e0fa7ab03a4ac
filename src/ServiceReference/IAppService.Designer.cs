namespace AppServerClient.ServiceReference {
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmCpafsWCF", SessionMode=SessionMode.Required)]
    public interface IAppService {
        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmCpafsWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmCpafsWCF/AS_GetRecordsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmCpafsWCF/AS_DataRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmCpafsWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/AS_GetParams", ReplyAction="http://kactus/IKNmCpafsWCF/AS_GetParamsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmCpafsWCF/AS_RowRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/AS_Execute", ReplyAction="http://kactus/IKNmCpafsWCF/AS_ExecuteResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]        
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/ProgramLogin", ReplyAction="http://kactus/IKNmCpafsWCF/ProgramLoginResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/Generic", ReplyAction="http://kactus/IKNmCpafsWCF/GenericResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmCpafsWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmCpafsWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmCpafsWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
		[OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/GenerarRMT", ReplyAction="http://kactus/IKNmCpafsWCF/GenerarRMTResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmCpafsWCF/AsignaEmpresaResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
		
        [OperationContractAttribute(Action="http://kactus/IKNmCpafsWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmCpafsWCF/EjecutarSQLResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }

   
}
