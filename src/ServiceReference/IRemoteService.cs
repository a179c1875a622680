/*
 * Declares the WCF service contract behind KNmRdned's channel. Each operation matches one
 * forwarding method of KNmRdned and is identified by explicit request and reply action names. The
 * contract requires sessions, so every channel built by Set_Appserver is its own session, and
 * InicializaServer repeats ProgramLogin on each new one.
 */
namespace KactusClient.ServiceReference {
    
    
    /// <summary>
    /// Generated client contract. ConfigurationName is the name client endpoint configuration uses
    /// for this contract, and it differs from the interface's own name. SessionMode.Required makes
    /// a binding without session support unusable with this contract.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRdnedWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IRemoteService {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets parameters typed as object carry object[] values through
        /// serialization. Ref parameters travel in both the request and the reply, and out
        /// parameters only in the reply.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRdnedWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is a ref object[] here, which is why KNmRdned.AS_GetRecords wraps a single COM
        /// value in a one-element array before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmRdnedWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is typed object[], so KNmRdned.AS_DataRequest casts its argument or substitutes {
        /// "" } for DBNull.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRdnedWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRdnedWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRdnedWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmRdnedWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/AS_Execute", ReplyAction="http://kactus/IKNmRdnedWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// The login operation. Its out array and error text are what KNmRdned.ProgramLogin hands
        /// back, and a return of 1 is what InicializaServer treats as a failed login.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRdnedWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/Generic", ReplyAction="http://kactus/IKNmRdnedWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRdnedWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRdnedWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRdnedWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRdnedWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRdnedWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Returns a code plus an out array and error text; KNmRdned.EjecutarSQL repeats this call
        /// once after reconnecting.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRdnedWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRdnedWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
